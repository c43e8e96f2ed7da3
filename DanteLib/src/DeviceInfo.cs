namespace DanteLib
{
    /// <summary>
    /// A Dante device of the routing grid: its transmit channels (OutputArray, the grid's columns)
    /// and receive channels (InputArray, the grid's rows). For each receive channel,
    /// RemoteDeviceName and RemoteTxNames name the device and transmit channel it receives from.
    /// </summary>
    public class DeviceInfo : IDevice
    {
        public DeviceInfo(string name, int channelCount)
        {
            Name = name;
            OutputArray = new InterfaceInfo[channelCount];
            InputArray = new InterfaceInfo[channelCount];
            RemoteDeviceName = new string[channelCount];
            RemoteTxNames = new string[channelCount];
            for (int i = 0; i < channelCount; i++)
            {
                OutputArray[i] = new InterfaceInfo { Name = "" };
                InputArray[i] = new InterfaceInfo { Name = "" };
                RemoteDeviceName[i] = "";
                RemoteTxNames[i] = "";
            }
        }

        public int DeviceID { get; set; }
        public string Name { get; set; }
        public string IP { get; set; }
        public InterfaceInfo[] OutputArray { get; set; }
        public InterfaceInfo[] InputArray { get; set; }
        public string[] RemoteDeviceName { get; set; }
        public string[] RemoteTxNames { get; set; }
    }
}
