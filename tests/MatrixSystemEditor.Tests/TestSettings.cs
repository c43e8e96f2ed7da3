// The program keeps its clients and mode in statics (CMatrixData, NetCilent, NetUdpClient), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
