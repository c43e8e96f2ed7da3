using CommLibrary;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// A device found while verifying a connection: its provision data and IDs.
    /// </summary>
    public class CDeviceInfo
    {
        public DeviceProvision devProv = new DeviceProvision();
        public ushort AppID;
        public ushort DeviceID;

        public string getDevInfo()
        {
            return string.Format("device {0}: AppID {1}, DeviceID {2:X4}, IP {3}", devProv.strDevName, AppID, DeviceID, string.Join(".", devProv.pIP));
        }
    }
}
