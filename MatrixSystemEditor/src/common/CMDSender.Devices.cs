/*
 * Frames each command with LCommand, records the frame in the generate-code viewer, and sends it
 * through a Cilent to one device or, for a scan, to the broadcast address. The split-transfer
 * method sends nothing; it only returns a CutInfo that describes how the data is divided into
 * 512-byte parts, which the caller then sends by part number.
 */
using System;
using CommLibrary;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// 设备命令：经 Cilent (TCP 或 UDP) 发出的帧
    /// </summary>
    public static partial class CMDSender
    {
        /// <summary> 分包时每包数据的长度 </summary>
        public const int CutPartLength = 512;

        /// <summary> 用 LCommand 组帧，目标为 dev 的机器ID与设备ID </summary>
        public static byte[] getPackage(DeviceProvision dev, int cmd, byte[] data)
        {
            LCommand lCommand = new LCommand(data.Length + 15, cmd) { ID_Machine = dev.pMachineID, Device_ID = dev.pDeviceID };
            return lCommand.getPackage_withDataArray(data);
        }

        public static void sendPackage(Cilent client, DeviceProvision dev, int cmd, byte[] data)
        {
            byte[] frame = getPackage(dev, cmd, data);
            // When matrixData does not exist yet, nothing is recorded, but the frame is still
            // sent.
            CMatrixData.matrixData?.generateCodeViewModel.Record(frame);
            client.sendData(frame, dev);
        }

        /// <summary> 搜索设备：广播 (机器ID、设备ID 均为 0xFFFF)，回复为命令 3 </summary>
        public static void sendCMD_scanDevicesID(Cilent client)
        {
            sendPackage(client, new DeviceProvision { pMachineID = 0xFFFF, pDeviceID = 0xFFFF }, 0x03, new byte[0]);
        }

        /// <summary> 读设备信息，回复为命令 0x59 </summary>
        public static void sendCMD_readDevices(Cilent client, DeviceProvision dev)
        {
            sendPackage(client, dev, 0x59, new byte[0]);
        }

        /// <summary>
        /// 准备一次分包发送 (CMatrixData.CutMemoryDataII 等按包序号发出)；isCut 为 false 时整包一次发出
        /// </summary>
        public static CutInfo? sendCMD_RPM_II_Sence(byte[] data, Cilent client, DeviceProvision dev, bool isCut)
        {
            // The part count rounds up: 1300 bytes give (1300 + 511) / 512 = 3 parts; without
            // isCut the count is 1 however long the data is.
            return new CutInfo
            {
                Data = data,
                _Cilent = client,
                _DeviceProvision = dev,
                TotalLength = data.Length,
                PartLength = CutPartLength,
                TotalIndex = isCut ? (data.Length + CutPartLength - 1) / CutPartLength : 1,
            };
        }
    }
}
