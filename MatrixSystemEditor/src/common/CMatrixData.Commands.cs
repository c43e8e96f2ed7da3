using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CommLibrary;
using DanteLib;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// 设备命令：每个命令的代码与数据同设备回复的那一帧 (iRead_* / MainWindow.convertData) 一致
    /// </summary>
    public partial class CMatrixData
    {
        /// <summary> 正在分包发送的数据，按命令 </summary>
        private readonly Dictionary<int, CutInfo> m_cutInfos = new Dictionary<int, CutInfo>();

        private void sendPackage(DeviceProvision dev, int cmd, byte[] data)
        {
            CMDSender.sendPackage(cilent, dev, cmd, data);
        }

        private static DeviceProvision deviceOf(int machineID, int deviceID, string ip)
        {
            // 本地 (离线) 设备可能没有 IP，此时 UDP 发往组播地址
            IPAddress addr;
            return new DeviceProvision { pMachineID = (ushort)machineID, pDeviceID = (ushort)deviceID, pIP = IPAddress.TryParse(ip.Trim(), out addr) ? addr.GetAddressBytes() : null };
        }

        #region ack
        /// <summary> 心跳：广播给所有设备 </summary>
        public void sendCMD_ACK()
        {
            sendPackage(new DeviceProvision { pMachineID = 0xFFFF, pDeviceID = 0xFFFF }, 163, new byte[0]);
        }

        public void sendCMD_ACK_RPM()
        {
            sendPackage(rpmDevProvision, 163, new byte[0]);
        }

        public void sendAck_RIO()
        {
            sendPackage(rioDevProvision, 163, new byte[0]);
        }

        public void sendAck_withNDevinfo(NDevInfo dev)
        {
            sendPackage(deviceOf(dev.MachineID, dev.DeviceID, dev.IpAddress), 163, new byte[0]);
        }

        /// <summary> 设备有回复：可以发下一条 (GPI 增益) </summary>
        public void resetCommunicateStatus()
        {
            isReady = true;
        }
        #endregion

        #region A8 设置
        /// <summary> 0x78 输入 1-12 / 0x7C 输出 13-24 的全部增益 </summary>
        public void sendCMD_FaderGain(int chindex)
        {
            int begIndex = chindex < 12 ? 0 : 12;
            byte[] data = new byte[12];
            for (int i = 0; i < 12; i++)
            {
                data[i] = m_A8Cover.m_ChanelEdit[begIndex + i].chGain;
            }
            sendPackage(matrixDevProvision, chindex < 12 ? 0x78 : 0x7C, data);
        }

        /// <summary> 0x4E 行号(1起) + 22 个增益 + 20 个开关 </summary>
        public void sendCMD_Matrix(int row)
        {
            List<byte> data = new List<byte> { (byte)(row + 1) };
            data.AddRange(m_A8Cover.m_matrixAry[row].Take(22));
            data.AddRange(m_A8Cover.m_matrixAryOnOff[row].Take(20));
            sendPackage(matrixDevProvision, 0x4E, data.ToArray());
        }

        /// <summary> 0x65 每字节：高 4 位输入静音，低 4 位输出静音 </summary>
        public void sendCMD_ChanelMute()
        {
            byte[] data = new byte[12];
            for (int i = 0; i < 12; i++)
            {
                data[i] = (byte)((m_A8Cover.m_ChanelEdit[i].chMute << 4) | (m_A8Cover.m_ChanelEdit[12 + i].chMute & 0x0F));
            }
            sendPackage(matrixDevProvision, 0x65, data);
        }

        /// <summary> 0x5A 通道(1-12) + 接口(0 输入 / 1 输出) + 20 字节名称 </summary>
        public void sendCMD_ChangeChName(int chindex)
        {
            List<byte> data = new List<byte> { (byte)(chindex % 12 + 1), (byte)(chindex < 12 ? 0 : 1) };
            data.AddRange(m_A8Cover.m_chanelName[chindex]);
            sendPackage(matrixDevProvision, 0x5A, data.ToArray());
        }

        /// <summary> 网络通道 (chindex 12 起) 用通道号 13-20 + 接口 + 16 字节名称 </summary>
        public void sendCMD_ChangeChNameService(int chindex, bool isInput)
        {
            if (chindex < 12)
            {
                sendCMD_ChangeChName(chindex + (isInput ? 0 : 12));
                return;
            }
            int netIndex = chindex - 12 + (isInput ? 0 : 8);
            List<byte> data = new List<byte> { (byte)(netIndex % 8 + 13), (byte)(netIndex < 8 ? 0 : 1) };
            data.AddRange(m_A8Cover.m_NetChanelName[netIndex]);
            sendPackage(matrixDevProvision, 0x5A, data.ToArray());
        }

        public void sendCMD_AESMixer()
        {
            sendPackage(matrixDevProvision, 77, m_A8Cover.m_AesMixerData);
        }

        /// <summary> 0x4B 序号 + 门限 + 时间 + 两字节(百/余) + 深度 </summary>
        public void sendCMD_DuckerParameter(int duckerIndex)
        {
            int[] param = m_A8Cover.m_duckerParameters[duckerIndex];
            sendPackage(matrixDevProvision, 0x4B, new byte[]
            {
                (byte)duckerIndex, (byte)param[0], (byte)param[1], (byte)(param[4] / 100), (byte)(param[4] % 100), (byte)param[5]
            });
        }

        /// <summary> 0x4C 序号 + 10 字节，每字节两个 4 位优先级 </summary>
        public void send_CMD_DuckerPriority(int duckerIndex)
        {
            byte[] priority = m_A8Cover.duckerPriorityData[duckerIndex];
            byte[] data = new byte[11];
            data[0] = (byte)duckerIndex;
            for (int j = 0; j < 10; j++)
            {
                data[1 + j] = (byte)((priority[2 * j] << 4) + priority[2 * j + 1]);
            }
            sendPackage(matrixDevProvision, 0x4C, data);
        }

        /// <summary> 157 两组：模式|状态&lt;&lt;4、输入通道、输入增益、8 个输出增益 (在线用 s_ 发送缓存) </summary>
        public void sendCMD_GPI()
        {
            List<byte> data = new List<byte>();
            for (int i = 0; i < 2; i++)
            {
                data.Add((byte)(m_A8Cover.m_Gpi[i] | (m_A8Cover.m_GpiStatus[i] << 4)));
                data.Add(m_A8Cover.m_GpiInputChannel[i]);
                data.Add(m_A8Cover.s_GpiInputGain[i]);
                data.AddRange(m_A8Cover.s_GpiOutputGain[i]);
            }
            sendPackage(matrixDevProvision, 157, data.ToArray());
        }

        /// <summary> 0x89 4 字节密码 + 锁定标志 </summary>
        public void sendCMD_WriteLockPWD()
        {
            List<byte> data = new List<byte>(m_A8Cover.lock_pass);
            data.Add(m_A8Cover.lockFlag);
            sendPackage(matrixDevProvision, 0x89, data.ToArray());
        }

        public void sendCMD_RelayControl()
        {
            sendPackage(matrixDevProvision, 109, m_A8Cover.m_Relay);
        }

        /// <summary> 恢复默认设置：应答 0x52 子命令 95 </summary>
        public void sendCMD_ResetToDefaultSetting()
        {
            sendPackage(matrixDevProvision, 95, new byte[0]);
        }

        /// <summary> 恢复出厂设置：应答 0x52 子命令 135 </summary>
        public void sendCMD_ResetToDefaultFactory()
        {
            sendPackage(matrixDevProvision, 135, new byte[0]);
        }

        /// <summary> 88 设备名称 16 字节 </summary>
        public void sendCMD_submitToChangeDevName()
        {
            sendPackage(matrixDevProvision, 88, m_A8Cover.m_DeviceName.Take(16).ToArray());
        }

        public void sendCMD_submitToChangeRVASDevName(ModuleRVAS module)
        {
            coverOf(module, out commom.IOCommon cover, out DeviceProvision dev);
            sendPackage(dev, 88, cover.m_DeviceName.Take(16).ToArray());
        }

        // 按 provision 的 pDeviceID 从字典取那台设备的数据，字典里没有时用当前数据
        private void coverOf(ModuleRVAS module, out commom.IOCommon cover, out DeviceProvision dev)
        {
            switch (module)
            {
                case ModuleRVAS.MRIO: dev = rioDevProvision; cover = IORIO200Dictionary.TryGetValue(dev.pDeviceID, out commom.IOCommon rio) ? rio : m_Rio200Cover; break;
                case ModuleRVAS.MRVC: dev = rvcDevProvision; cover = IORVC1000Dictionary.TryGetValue(dev.pDeviceID, out commom.IORVC1000 rvc) ? rvc : m_RVCover; break;
                case ModuleRVAS.MRVC100D: dev = rvc100DDevProvision; cover = IORVC100DDictionary.TryGetValue(dev.pDeviceID, out PageLeveII.IORVC100D rvc100D) ? rvc100D : m_RVC100DCover; break;
                case ModuleRVAS.RPM: dev = rpmDevProvision; cover = IORPM200Dictionary.TryGetValue(dev.pDeviceID, out commom.IORPM200 rpm) ? rpm : m_RPMCover; break;
                default: dev = rvaDevProvision; cover = IORVA200Dictionary.TryGetValue(dev.pDeviceID, out commom.IORVC1000 rva) ? rva : m_RVACover; break;
            }
        }

        /// <summary> 148 读网络通道名，回复由 iRead_NetChName 读入 </summary>
        public void getNetworkNames()
        {
            sendPackage(matrixDevProvision, 148, new byte[0]);
        }
        #endregion

        #region 读取 (recall)
        /// <summary> 0x60 当前场景；onlyScene 为 false 时再读预设列表 (0x61) </summary>
        public void sendCMD_recallCurrence(bool onlyScene)
        {
            sendPackage(matrixDevProvision, 0x60, new byte[0]);
            if (!onlyScene)
            {
                sendCMD_recallPresetList();
            }
        }

        public void procesRecallAckComStatus()
        {
            sendCMD_recallCurrence(false);
        }

        public void sendCMD_recallPresetList()
        {
            sendPackage(matrixDevProvision, 0x61, new byte[0]);
        }

        /// <summary> 回复为 150、151、152 三个包 </summary>
        public void sendCMD_recallRPMCurrence()
        {
            sendPackage(rpmDevProvision, 0x60, new byte[0]);
        }

        /// <summary> kind 1 = RVC1000, 2 = RVA200 </summary>
        public void sendCMD_recallRPVCurrence(int kind)
        {
            sendPackage(kind == 1 ? rvcDevProvision : rvaDevProvision, 0x60, new byte[0]);
        }

        /// <summary> RVC100D 当前场景 </summary>
        public void sendCMD_recallRPVC300urrence()
        {
            sendPackage(rvc100DDevProvision, 0x60, new byte[0]);
        }

        /// <summary> RIO200 只有设备信息 (0x59) </summary>
        public void sendCMD_recallRIOCurrence()
        {
            sendCMD_ReadDevinfo(rioDevProvision);
        }

        public void sendCMD_ReadDevinfo(DeviceProvision dev)
        {
            CMDSender.sendCMD_readDevices(cilent, dev);
        }
        #endregion

        #region 场景保存与分包
        private CutInfo? newCut(byte[] data, DeviceProvision dev)
        {
            return CMDSender.sendCMD_RPM_II_Sence(data, cilent, dev, !IsTcpMode);
        }

        /// <summary>
        /// 发出 cmd 的第 part 包 (info 不为空时先记下新的分包数据)；设备每收到一包应答 164/165，
        /// MainWindow 再调用发出下一包。只有一包时发完整的帧。
        /// </summary>
        private void sendCutPart(CutInfo? info, int part, int cmd)
        {
            CutInfo cut;
            lock (m_cutInfos)
            {
                if (info.HasValue)
                {
                    m_cutInfos[cmd] = info.Value;
                }
                if (!m_cutInfos.TryGetValue(cmd, out cut) || part >= cut.TotalIndex)
                {
                    return;
                }
            }
            if (cut.TotalIndex == 1)
            {
                CMDSender.sendPackage(cut._Cilent, cut._DeviceProvision, cmd, cut.Data);
                return;
            }
            // 分包：[11]包数 [12]序号 [13-14]总长 [15-16]本包长 [17-20]发送方IP，[size-2] = 0x55
            int partLength = Math.Min(cut.PartLength, cut.TotalLength - part * cut.PartLength);
            byte[] data = new byte[10 + partLength];
            data[0] = (byte)cut.TotalIndex;
            data[1] = (byte)part;
            data[2] = (byte)(cut.TotalLength >> 8);
            data[3] = (byte)cut.TotalLength;
            data[4] = (byte)(partLength >> 8);
            data[5] = (byte)partLength;
            IPAddress.Parse(CDefine.LocalAddress).GetAddressBytes().CopyTo(data, 6);
            Array.Copy(cut.Data, part * cut.PartLength, data, 10, partLength);
            byte[] package = CMDSender.getPackage(cut._DeviceProvision, cmd, data);
            package[package.Length - 2] = 0x55;
            cut._Cilent.sendData(package, cut._DeviceProvision);
        }

        /// <summary> 93 A8 整个场景 (getPackageOfCurrentScene) </summary>
        public void sendCMD_loadFromPC(IOMatrixA8 ioMatrixA8)
        {
            cutLoadFromLocalToDevice(newCut(ioMatrixA8.getPackageOfCurrentScene(), matrixDevProvision), 0);
        }

        public void cutLoadFromLocalToDevice(CutInfo? info, int part)
        {
            sendCutPart(info, part, 93);
        }

        /// <summary> RPM200：先发包 I (150)，设备回 150 后 MainWindow 发包 II 的 151、152 </summary>
        public void sendCMD_Save_RPM100Sence()
        {
            m_RPMCover.isSaving = true;
            // 与包 II (MainWindow) 一样分包
            CutMemoryDataI(CMDSender.sendCMD_RPM_II_Sence(m_RPMCover.getPacakgeIOfData(), cilent, rpmDevProvision, true), 0);
        }

        public void CutMemoryDataI(CutInfo? info, int part)
        {
            sendCutPart(info, part, MatrixCMD.F_RPM200_Name);
        }

        public void CutMemoryDataII(CutInfo? info, int part, int cmd)
        {
            sendCutPart(info, part, cmd);
        }

        /// <summary> 93 RVC1000 (kind 1) / RVA200 (kind 2) 面板数据 </summary>
        public void sendCMD_Save_RVC1000Sence(int kind)
        {
            if (kind == 1)
            {
                sendPackage(rvcDevProvision, (int)MatrixCMD.CUCMD.Q_U_RVC1000Parameter, m_RVCover.getPacakgeOfData());
            }
            else
            {
                sendPackage(rvaDevProvision, (int)MatrixCMD.CUCMD.Q_U_RVC1000Parameter, m_RVACover.getPacakgeOfData());
            }
        }

        /// <summary> 155 RVC100D 场景 </summary>
        public void sendCMD_Save_RVC100DSence()
        {
            sendCut_CMD_Save_RVC100DSence(newCut(m_RVC100DCover.getPacakgeOfData(), rvc100DDevProvision), 0);
        }

        public void sendCut_CMD_Save_RVC100DSence(CutInfo? info, int part)
        {
            sendCutPart(info, part, 155);
        }

        /// <summary> 105 内存块 index (0-24)；设备存好后回 106 + index </summary>
        public void sendCMD_ImportLocalMemoryDataToDevice(int index)
        {
            PKMemoryExportindex = index;
            byte[] data = new byte[1 + MEMORY_BLOCK];
            data[0] = (byte)index;
            Array.Copy(m_meoryRead, index * MEMORY_BLOCK, data, 1, MEMORY_BLOCK);
            SendCutMemoryData(newCut(data, matrixDevProvision), 0);
        }

        public void SendCutMemoryData(CutInfo? info, int part)
        {
            sendCutPart(info, part, 105);
        }

        /// <summary> 102 读内存块 index，回复由 pushMemoryData_toExport 收下；共 25 块 </summary>
        public void sendCMD_exportMemoryDataToLocal(int index)
        {
            if (index >= MEMORY_BLOCKS)
            {
                return;
            }
            sendPackage(matrixDevProvision, 102, new byte[] { (byte)index });
        }

        /// <summary> RPM200 恢复默认，设备回 150-152 </summary>
        public void sendCMD_RPM_DefaultSetting()
        {
            sendPackage(rpmDevProvision, 95, new byte[0]);
        }
        #endregion

        #region 设备 ID 与 Dante
        /// <summary> 0x9C 新 ID (高字节) + IP + MAC，与设备的确认帧相同 </summary>
        public void sendCMD_submitToChangeDevId(byte newId, string ip, string mac)
        {
            DeviceProvision dev = deviceOf(6, matrixDevProvision.pDeviceID, ip);
            List<byte> data = new List<byte> { newId, 0 };
            data.AddRange(dev.pIP);
            data.AddRange(mac.Trim().Split('-').Select(s => Convert.ToByte(s, 16)));
            sendPackage(dev, 0x9C, data.ToArray());
        }

        /// <summary>
        /// 141 给接收方 A8 (行)：通道(1-8) + 状态 + 发送通道名 16 + 发送设备名 32，与设备的回复相同
        /// </summary>
        public void sendNetworkRouting(int rowDevIndex, int colDevIndex, int rowIndex, int colIndex, bool status)
        {
            DeviceInfo rxDev = DeviceInfos[rowDevIndex];
            DeviceInfo txDev = DeviceInfos[colDevIndex];
            List<byte> data = new List<byte> { (byte)rowIndex, (byte)(status ? 1 : 0) };
            data.AddRange(UtilCover.StringToBytes(txDev.OutputArray[colIndex - 1].Name, 16));
            data.AddRange(UtilCover.StringToBytes(txDev.Name, 32));
            sendPackage(deviceOf(6, rxDev.DeviceID, rxDev.IP), 141, data.ToArray());
        }

        /// <summary> 0x06 向每台在线 A8 读 Dante 名称 (MainWindow.handleDanteData) </summary>
        public void sendNetworkInfoSync()
        {
            foreach (NDevInfo dev in OnlineDevInfos.ToList())
            {
                if (dev.MachineID == 6 && !dev.IsLocalDevice)
                {
                    sendPackage(deviceOf(6, dev.DeviceID, dev.IpAddress), 0x06, new byte[0]);
                }
            }
        }
        #endregion
    }
}
