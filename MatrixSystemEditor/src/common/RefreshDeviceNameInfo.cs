/*
 * Holds a device ID, machine ID and name, starting at 65536, 6 and an empty string; the
 * auto-properties raise no change notifications themselves.
 */
using DanteLib;

namespace MatrixSystemEditor.common
{
    public class RefreshDeviceNameInfo : NotificationObject
    {
        public RefreshDeviceNameInfo()
        {
            DeviceID    = 65536;
            MachineID   = 6;
            DevName     = "";
        }

        public int DeviceID { get; set; }
        public int MachineID { get; set; }
        public string DevName { get; set; }
    }
}
