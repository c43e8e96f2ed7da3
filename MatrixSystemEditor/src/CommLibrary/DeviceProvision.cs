/*
 * Holds one device's identity fields and decodes the 16-byte name buffer into strDevName on
 * request.
 */
namespace CommLibrary
{
    /// <summary>
    /// 一台设备的标识：机型、ID、IP、名称、版本
    /// </summary>
    public class DeviceProvision
    {
        public ushort pMachineID;
        public ushort pDeviceID;
        public byte[] pIP;
        public byte[] pDeviceName = new byte[16];
        public byte[] pFirmwareVer = new byte[2];
        public byte[] pDevSNONumber;
        public bool isModuleConnect;
        public string strDevName = "";

        public string getStrDevName()
        {
            // The decoded, trimmed name is also cached in strDevName.
            strDevName = UtilCover.BytesToString(pDeviceName, pDeviceName.Length, true).Trim();
            return strDevName;
        }

        /// <summary> 复制除 IP 以外的字段 </summary>
        public void devProvisionCopy(DeviceProvision src)
        {
            pMachineID = src.pMachineID;
            pDeviceID = src.pDeviceID;
            // Arrays are assigned by reference, so afterwards both objects share the same name,
            // firmware and serial buffers.
            pDeviceName = src.pDeviceName;
            pFirmwareVer = src.pFirmwareVer;
            pDevSNONumber = src.pDevSNONumber;
            isModuleConnect = src.isModuleConnect;
            strDevName = src.strDevName;
        }
    }
}
