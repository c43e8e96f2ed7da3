/*
 * Holds the editor's shared state: one process-wide CMatrixData instance and a set of static
 * flags. The instance keeps a "cover" object for the device of each type being edited,
 * dictionaries of per-device data keyed by ID, the scanned and online device lists, Dante channel
 * names, and a buffer for the memory-file export. shareData must run before matrixData or devScan
 * is used, because both stay null until then. The cilent property and isConnected both follow
 * IsTcpMode, so setMode decides which client every later call uses. The iRead_* and
 * pushMemoryData_toExport methods copy fields from received frames straight into the covers and
 * the buffer.
 */
using System;
using System.Collections.Generic;
using CommLibrary;
using DanteLib;
using Lib.Controls;
using MatrixSystemEditor.commom;
using MatrixSystemEditor.PageLeveII;
using MatrixSystemEditor.PaageLeveI;
using MatrixSystemEditor.Scanner;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// 共享的数据模型：所有设备的数据、当前编辑的设备 (cover)、设备列表与通信状态。
    /// 发给设备的命令在 CMatrixData.Commands.cs。
    /// </summary>
    public partial class CMatrixData
    {
        public const int MEMORY_BLOCK = 4113;        //内存文件每块长度 (当前场景 + 24 个预设)
        /// <summary>
        /// Number of blocks. Together with MEMORY_BLOCK it sizes m_meoryRead (4113 * 25 = 102825
        /// bytes) and LoadGrain.grains (25 flags).
        /// </summary>
        public const int MEMORY_BLOCKS = 25;

        #region 静态状态
        /// <summary>
        /// The single shared instance. It is null until shareData creates it, and nothing here
        /// replaces it afterwards.
        /// </summary>
        public static CMatrixData matrixData;
        public static MainWindow mainWindow;
        public static DeviceScaner devScan;
        public static bool IsTcpMode;                //true: 局域网 (TCP) 模式；false: Dante (UDP) 模式
        public static bool OXLoadSaveOffLine;        //离线编辑：加载保存只在本地进行
        public static bool ConfigWindProcing;        //预设窗口正在加载/保存
        public static bool isLoadingSaving;
        public static bool load_OpenDataNotFullyFinished;
        public static bool IsShowMessageWindow;
        /// <summary>
        /// Starts empty and is only read here, through getMainDevIP.
        /// </summary>
        public static string mainDevIP = "";

        // 当前模式下的通信客户端
        public static Cilent cilent
        {
            // The cast gives both branches the common type Cilent. The result is the static client
            // of the current mode, which can be null if that client has not been created yet;
            // isConnected checks for that.
            get { return IsTcpMode ? (Cilent)NetCilent.netCilent : NetUdpClient.netUdpClient; }
        }

        /// <summary>
        /// Creates matrixData and devScan only on the first call, so repeated calls keep the
        /// existing data. NetCilent.shareCilent runs on every call.
        /// </summary>
        public static void shareData()
        {
            if (matrixData == null)
            {
                matrixData = new CMatrixData();
            }
            NetCilent.shareCilent();
            if (devScan == null)
            {
                devScan = new DeviceScaner();
            }
        }

        public static void setMode(bool lanMode)
        {
            // Only sets the flag; no connection is opened or closed here.
            IsTcpMode = lanMode;
        }

        public static bool isConnected()
        {
            if (IsTcpMode)
            {
                return NetCilent.netCilent != null && NetCilent.netCilent.isConnected();
            }
            return NetUdpClient.netUdpClient != null && NetUdpClient.netUdpClient.Connected;
        }

        // 帧的倒数第二字节是其余所有字节的异或；分包帧在此处放 0x55
        public static bool CheckSum(List<byte> data)
        {
            // Example: for the bytes 01 02 X 04, index 2 is skipped and 01^02^04 = 07, so the
            // frame passes if X is 07 or 0x55. The list needs at least two bytes, otherwise data[n
            // - 2] throws.
            int n = data.Count;
            byte nCheck = 0;
            for (int i = 0; i < n; i++)
            {
                if (i != n - 2)
                {
                    nCheck ^= data[i];
                }
            }
            return data[n - 2] == nCheck || data[n - 2] == 0x55;
        }

        // 本程序支持的设备类型 (AppID)
        public static bool isBelongMatrixSeries(int appId)
        {
            // Accepts exactly these AppIDs; any other value, including zero or a negative one,
            // returns false.
            switch (appId)
            {
                case 2:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                case 33:
                case 34:
                    return true;
                default:
                    return false;
            }
        }
        #endregion

        #region 设备数据
        /// <summary>
        /// Covers are created once in the constructor and then reused, so a page that keeps a
        /// reference sees later updates written into the same object.
        /// </summary>
        public IOMatrixA8 m_A8Cover;
        public IORPM200 m_RPMCover;
        public IORVC1000 m_RVCover;
        public IORVC1000 m_RVACover;
        public IORVC100D m_RVC100DCover;
        public IOCommon m_Rio200Cover;
        public byte m_RVAEsStatus;

        /// <summary>
        /// Each DeviceProvision is tagged with the machine ID of its device type, the same values
        /// as in MatrixDevice.
        /// </summary>
        public DeviceProvision matrixDevProvision = new DeviceProvision { pMachineID = 6 };
        public DeviceProvision rpmDevProvision = new DeviceProvision { pMachineID = 8 };
        public DeviceProvision rvcDevProvision = new DeviceProvision { pMachineID = 9 };
        public DeviceProvision rvaDevProvision = new DeviceProvision { pMachineID = 10 };
        public DeviceProvision rvc100DDevProvision = new DeviceProvision { pMachineID = 33 };
        public DeviceProvision rioDevProvision = new DeviceProvision { pMachineID = 11 };

        /// <summary>
        /// Per-type device data keyed by int. Nothing in this class adds to or clears these
        /// dictionaries.
        /// </summary>
        public Dictionary<int, IOMatrixA8> IOMatrixA8Dictionary = new Dictionary<int, IOMatrixA8>();
        public Dictionary<int, IORPM200> IORPM200Dictionary = new Dictionary<int, IORPM200>();
        public Dictionary<int, IORVC1000> IORVC1000Dictionary = new Dictionary<int, IORVC1000>();
        public Dictionary<int, IORVC1000> IORVA200Dictionary = new Dictionary<int, IORVC1000>();
        public Dictionary<int, IORVC100D> IORVC100DDictionary = new Dictionary<int, IORVC100D>();
        public Dictionary<int, IOCommon> IORIO200Dictionary = new Dictionary<int, IOCommon>();
        public List<IOCommon> ioCommons = new List<IOCommon>();   //预设加载/保存的设备数据
        #endregion

        #region 设备列表
        /// <summary>
        /// OnlineDevInfos and allScanDevList are filled through addOrReplace, so each holds at most
        /// one entry per MachineID + DeviceID. ClearAllDeviceInfo does not empty them.
        /// </summary>
        public List<NDevInfo> OnlineDevInfos = new List<NDevInfo>();
        public List<NDevInfo> allScanDevList = new List<NDevInfo>();
        public List<NDevInfo> ScanDevList = new List<NDevInfo>();
        public List<DevNamInfo> A8DevList = new List<DevNamInfo>();
        public List<DevNamInfo> RVC_100DList = new List<DevNamInfo>();
        /// <summary>
        /// Keyed by machine ID. The constructor puts RVC_100DList under 33, so AddtoOtherDevList
        /// with machine ID 33 fills RVC_100DList.
        /// </summary>
        public Dictionary<int, List<DevNamInfo>> OtherDevList = new Dictionary<int, List<DevNamInfo>>();

        //Dante 路由：按 A8 的 DeviceID 存放的通道名称
        public List<int> a8List = new List<int>();
        public Dictionary<int, string[]> LocalTxNames = new Dictionary<int, string[]>();
        public Dictionary<int, string[]> LocalRxNames = new Dictionary<int, string[]>();
        public Dictionary<int, string[]> RemoteTxNames = new Dictionary<int, string[]>();
        public Dictionary<int, string[]> RemoteDeviceName = new Dictionary<int, string[]>();
        public List<DanteLib.DeviceInfo> DeviceInfos = new List<DanteLib.DeviceInfo>();
        #endregion

        #region 其它状态
        /// <summary>
        /// Export buffer: block n starts at n * 4113 and is written by pushMemoryData_toExport.
        /// </summary>
        public byte[] m_meoryRead = new byte[MEMORY_BLOCK * MEMORY_BLOCKS];   //内存文件缓冲
        public int PKMemoryExportindex;              //正在导入设备的内存数据块序号
        public bool isNeedRepeatSendMemoryPackage;
        public int tempIndex;
        public bool isReady;
        public LoadGrain m_loadGrain = new LoadGrain();
        public CorpInfo corpInfo = new CorpInfo();
        public GenerateCodeViewModel generateCodeViewModel = new GenerateCodeViewModel();
        #endregion

        public CMatrixData()
        {
            m_A8Cover = new IOMatrixA8();
            m_RPMCover = new IORPM200();
            // The two IORVC1000 covers differ only in their constructor argument.
            m_RVCover = new IORVC1000(0);
            m_RVACover = new IORVC1000(1);
            m_RVC100DCover = new IORVC100D();
            m_Rio200Cover = new IOCommon { AppID = 11 };
            // Stores the list object itself, not a copy. ClearAllDeviceInfo empties lists in
            // place, so this link survives a clear.
            OtherDevList[33] = RVC_100DList;
        }

        #region 设备列表操作
        // 已在列表中 (按 DeviceID) 时只更新名称和地址，返回 true；新设备加入列表，返回 false
        private static bool addDevNamInfo(List<DevNamInfo> list, string name, int devId, string ip)
        {
            // Linear search on devID only. A matching entry keeps its position and has its name
            // and ip overwritten.
            foreach (DevNamInfo info in list)
            {
                if (info.devID == devId)
                {
                    info.devName = name;
                    info.ip = ip;
                    return true;
                }
            }
            list.Add(new DevNamInfo { devName = name, devID = devId, ip = ip });
            return false;
        }

        public bool AddToA8DevList(string name, ushort devId, string ip)
        {
            return addDevNamInfo(A8DevList, name, devId, ip);
        }

        public void AddtoOtherDevList(string name, ushort machineId, ushort devId, string ip)
        {
            // The list for a new machine ID is created on first use. The found-or-added result of
            // addDevNamInfo is not used here.
            if (!OtherDevList.ContainsKey(machineId))
            {
                OtherDevList[machineId] = new List<DevNamInfo>();
            }
            addDevNamInfo(OtherDevList[machineId], name, devId, ip);
        }

        // 同一台设备 (AppID + DeviceID) 只保留最新的一条
        private static void addOrReplace(List<NDevInfo> list, NDevInfo dev)
        {
            // Matches on MachineID and DeviceID through isSameDevice. A match is replaced in
            // place, so order and count stay the same; otherwise the device is appended.
            int index = list.FindIndex(d => d.isSameDevice(dev));
            if (index >= 0)
            {
                list[index] = dev;
            }
            else
            {
                list.Add(dev);
            }
        }

        public void AddOnlineDevice(NDevInfo dev)
        {
            addOrReplace(OnlineDevInfos, dev);
        }

        public void addScanDev(NDevInfo dev)
        {
            addOrReplace(allScanDevList, dev);
        }

        public void ClearAllDeviceInfo()
        {
            A8DevList.Clear();
            // The lists are emptied but the keys and list objects are kept, which preserves the
            // RVC_100DList link. OnlineDevInfos, allScanDevList and DeviceInfos are left
            // untouched.
            foreach (List<DevNamInfo> list in OtherDevList.Values)
            {
                list.Clear();
            }
            ScanDevList.Clear();
            a8List.Clear();
            LocalTxNames.Clear();
            LocalRxNames.Clear();
            RemoteTxNames.Clear();
            RemoteDeviceName.Clear();
        }

        public string getMainDevIP()
        {
            return mainDevIP;
        }

        // 设备在搜索列表中且在线时：心跳正常为绿，心跳超时为红；离线 (IsLocalDevice) 或不在列表中为灭
        public LED_Status gDevStatus(int appId, int devId)
        {
            // Takes the first matching entry in the search page's list. Entries marked
            // IsLocalDevice are skipped, so a device that exists only locally gives LED_Normal.
            foreach (NDevInfo dev in SingleTon<SeachDevicePage>.GetInstance().m_devInfoList)
            {
                if (dev.MachineID == appId && dev.DeviceID == devId && !dev.IsLocalDevice)
                {
                    return dev.isAckOffLine() ? LED_Status.LED_Red : LED_Status.LED_Green;
                }
            }
            return LED_Status.LED_Normal;
        }

        // Dante 页面：把收到的通道名称填进各设备
        public void getInfoFromNdevices(Dictionary<string, DanteLib.DeviceInfo> devices)
        {
            // Names are copied by position: a device with N outputs reads
            // LocalTxNames[id][0..N-1], so each stored array must be at least as long as the
            // device's port array or the indexer throws. Every device is appended to DeviceInfos
            // on each call, and this method never clears that list.
            foreach (DanteLib.DeviceInfo info in devices.Values)
            {
                int id = info.DeviceID;
                for (int i = 0; LocalTxNames.ContainsKey(id) && i < info.OutputArray.Length; i++)
                {
                    info.OutputArray[i].Name = LocalTxNames[id][i];
                }
                for (int i = 0; LocalRxNames.ContainsKey(id) && i < info.InputArray.Length; i++)
                {
                    info.InputArray[i].Name = LocalRxNames[id][i];
                }
                if (RemoteTxNames.ContainsKey(id))
                {
                    info.RemoteTxNames = RemoteTxNames[id];
                }
                if (RemoteDeviceName.ContainsKey(id))
                {
                    info.RemoteDeviceName = RemoteDeviceName[id];
                }
                DeviceInfos.Add(info);
            }
        }
        #endregion

        #region RPM 分区
        public void ClearZonedataWithIndex(int zoneIndex, int deviceCount)
        {
            // Zeroes the first deviceCount entries of the zone's row. zoneIndex and deviceCount
            // must fall inside m_rpmData, or Array.Clear throws.
            Array.Clear(m_RPMCover.m_rpmData[zoneIndex], 0, deviceCount);
        }

        public void SetAllZonedataWithIndex(int zoneIndex, int deviceCount)
        {
            // Sets the first deviceCount entries of the zone's row to 1, the counterpart of
            // ClearZonedataWithIndex.
            for (int i = 0; i < deviceCount; i++)
            {
                m_RPMCover.m_rpmData[zoneIndex][i] = 1;
            }
        }
        #endregion

        #region 设备名称与设备信息
        public void setRIO100DevName(string name)
        {
            m_Rio200Cover.setDevName(name);
        }

        public string nameofRIODev()
        {
            return m_Rio200Cover.nameofDevice();
        }

        public void setRVASDeviceName(ModuleRVAS module, string name)
        {
            // coverOf supplies the cover for module; its second out value is not needed here.
            coverOf(module, out commom.IOCommon cover, out _);
            cover.setDevName(name);
        }

        // 设备信息回应：11 起 16 字节名称，27 为 MCU 版本。名称没变时返回 true
        private static bool readDeviceInfo(IOCommon io, List<byte> data)
        {
            // Each byte is compared before it is overwritten, so same stays true only if all 16
            // name bytes were unchanged. The name is copied in either case. data needs at least 28
            // bytes and m_DeviceName at least 16.
            bool same = true;
            for (int i = 0; i < 16; i++)
            {
                same &= io.m_DeviceName[i] == data[11 + i];
                io.m_DeviceName[i] = data[11 + i];
            }
            io.m_McuVer = data[27];
            return same;
        }

        public void iRead_RvA200_DeviceInfo(List<byte> data)
        {
            // Unlike iRead_Rio100_DeviceInfo, this discards whether the name changed.
            readDeviceInfo(m_RVACover, data);
        }

        public void iRead_Rvc1000_DeviceInfo(List<byte> data)
        {
            readDeviceInfo(m_RVCover, data);
        }

        public bool iRead_Rio100_DeviceInfo(List<byte> data)
        {
            return readDeviceInfo(m_Rio200Cover, data);
        }
        #endregion

        #region 内存文件
        public void clearMemoryRead()
        {
            Array.Clear(m_meoryRead, 0, m_meoryRead.Length);
        }

        // 导出内存回应：11 为块序号 (0~24)，12 起为该块数据
        public void pushMemoryData_toExport(List<byte> data)
        {
            // Example: a frame carrying block 2 with 4113 data bytes is 12 + 4113 + 4 = 4129 bytes
            // long, so Count - 16 = 4113 bytes are copied to offset 2 * 4113 = 8226. A shorter
            // block leaves the rest of its slot unchanged. A block index above 24, or a frame
            // under 16 bytes, makes CopyTo throw.
            int index = data[11];
            data.CopyTo(12, m_meoryRead, index * MEMORY_BLOCK, Math.Min(MEMORY_BLOCK, data.Count - 16));
        }
        #endregion

        /// <summary> 扫描到的设备名称与 ID (RVC100D 页面的设备下拉表) </summary>
        public class DevNamInfo
        {
            public string devName;
            public int devID;
            public string ip;
        }

        /// <summary> 内存导入时已发送的数据块 </summary>
        public class LoadGrain
        {
            /// <summary>
            /// One flag per memory block; resetGrains sets them all back to false.
            /// </summary>
            public bool[] grains = new bool[MEMORY_BLOCKS];

            public void resetGrains()
            {
                Array.Clear(grains, 0, grains.Length);
            }
        }

        /// <summary> 程序的产品信息 (来自 ini) </summary>
        public class CorpInfo
        {
            public string ProductName;
            public string ProductVer;
        }
    }
}
