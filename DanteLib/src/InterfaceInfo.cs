namespace DanteLib
{
    /// <summary>
    /// One transmit or receive channel of a DeviceInfo.
    /// </summary>
    public class InterfaceInfo
    {
        public string Name { get; set; }
    }
}
