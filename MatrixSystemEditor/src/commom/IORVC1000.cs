using System;

namespace MatrixSystemEditor.commom
{
    /// <summary>
    /// RVC-1000 (AppID 9, 变体 0, 字段后缀 _C) 与 RVA-200 (AppID 10, 变体 1, 字段后缀 _A) 的面板数据。
    /// 两者的数据包布局相同：
    /// 0 改语言标志, 1 锁定标志, 2-5 密码, 6-25 设备名称, 26-49 24 个通道标志,
    /// 50-61 12 个路由标志, 62 MCU 版本, 63 屏保。
    /// </summary>
    [Serializable]
    public class IORVC1000 : IOCommon
    {
        public const int MAX_CH = 24;      //通道数
        public const int MAX_ROUTE = 12;   //路由数
        public static string FileFilter = "RVC-1000 File(*.RVC)|*.RVC";
        public static string FileExeName = "RVC";
        public static string FileFilter1 = "RVA-200 File(*.RVA)|*.RVA";
        public static string FileExeName1 = "RVA";

        public int m_variant;                //0: RVC-1000, 1: RVA-200
        public byte[] m_ChanControlFlag;     //通道参数标志
        public byte[] m_RoutingEnableFlag;   //通道路由使能标志
        public byte IsScreenSaver;           //!< 屏保标志

        public byte[] password_C;
        public byte[] Firstpassword_C;
        public byte lockflag_C;
        public byte IsChangelanguage_C;
        public byte[] password_A;
        public byte[] Firstpassword_A;
        public byte lockflag_A;
        public byte IsChangelanguage_A;

        public IORVC1000() : this(0)
        {
        }

        public IORVC1000(int variant)
        {
            m_variant = variant;
            AppID = (variant == 1) ? 10 : 9;
            m_ChanControlFlag = new byte[MAX_CH];
            m_RoutingEnableFlag = new byte[MAX_ROUTE];
            password_C = new byte[4];
            Firstpassword_C = new byte[4];
            password_A = new byte[4];
            Firstpassword_A = new byte[4];
            len_sence = 64;
            sFileFilter = (variant == 1) ? FileFilter1 : FileFilter;
            sFileName = (variant == 1) ? FileExeName1 : FileExeName;
            SetDefault(Lib.Controls.LocalizationXamManager.GetString((variant == 1) ? "RVA200Name" : "RVC1000Name"));
        }

        public void SetDefault(string defaultDeviceName)
        {
            setDevName(defaultDeviceName);
            IsScreenSaver = 1;
            lockflag_C = 0;
            lockflag_A = 0;
            IsChangelanguage_C = 0xff;
            IsChangelanguage_A = 0xff;
            // 默认密码 "0000"，页面以 '0' 判断未设密码
            for (int i = 0; i < 4; i++)
            {
                password_C[i] = Firstpassword_C[i] = (byte)'0';
                password_A[i] = Firstpassword_A[i] = (byte)'0';
            }
            for (int i = 0; i < MAX_CH; i++)
            {
                m_ChanControlFlag[i] = 1;
            }
            for (int i = 0; i < MAX_ROUTE; i++)
            {
                m_RoutingEnableFlag[i] = 1;
            }
        }

        // 每半边 (0-11, 12-23) 至少要选一个通道
        public bool isDataSelEmpty()
        {
            bool low = false, high = false;
            for (int i = 0; i < MAX_CH; i++)
            {
                if (m_ChanControlFlag[i] != 0)
                {
                    if (i < MAX_CH / 2) low = true; else high = true;
                }
            }
            return !(low && high);
        }

        public void copy(IORVC1000 src, byte ischangelanguage = 0xff)
        {
            if (src != null)
            {
                DevID = src.DevID;
                m_McuVer = src.m_McuVer;
                IsScreenSaver = src.IsScreenSaver;
                lockflag_C = src.lockflag_C;
                lockflag_A = src.lockflag_A;
                IsChangelanguage_C = ischangelanguage;
                IsChangelanguage_A = ischangelanguage;
                Array.Copy(src.password_C, password_C, 4);
                Array.Copy(src.password_A, password_A, 4);
                Array.Copy(src.m_DeviceName, m_DeviceName, LEN_DEVN);
                Array.Copy(src.m_ChanControlFlag, m_ChanControlFlag, MAX_CH);
                Array.Copy(src.m_RoutingEnableFlag, m_RoutingEnableFlag, MAX_ROUTE);
            }
        }

        public override bool loadPacakge(byte[] m_data, bool isRecall = false, bool IsCheckData = false)
        {
            return loadPacakge(m_data, isRecall, m_variant + 1, IsCheckData);
        }

        //kind: 1 = RVC-1000 (_C), 2 = RVA-200 (_A)
        public bool loadPacakge(byte[] m_data, bool isRecall, int kind, bool IsCheckData = false)
        {
            int check_cs = IsCheckData ? xorOf(getPacakgeOfData()) : 0;
            // 第 0 字节是改语言标志，不读回
            int startindex = (isRecall ? 11 : 0) + 1;
            byte[] pwd = new byte[4];
            byte lockflag = m_data[startindex++];
            for (int index = 0; index < 4; index++)
            {
                pwd[index] = m_data[startindex++];
            }
            if (kind == 2)
            {
                lockflag_A = lockflag;
                password_A = pwd;
            }
            else
            {
                lockflag_C = lockflag;
                password_C = pwd;
            }
            for (int index = 0; index < LEN_DEVN; index++)
            {
                m_DeviceName[index] = m_data[startindex++];
            }
            for (int index = 0; index < MAX_CH; index++)
            {
                m_ChanControlFlag[index] = m_data[startindex++];
            }
            for (int index = 0; index < MAX_ROUTE; index++)
            {
                m_RoutingEnableFlag[index] = m_data[startindex++];
            }
            m_McuVer = m_data[startindex++];
            IsScreenSaver = m_data[startindex++];
            int check_cs1 = IsCheckData ? xorOf(getPacakgeOfData()) : 0;
            return check_cs1 == check_cs;
        }

        // 选出要保存的数据并按照数据结构排列好
        public override byte[] getPacakgeOfData()
        {
            int ppos = 0;
            byte[] pakdata = new byte[len_sence];
            bool isRVA = (m_variant == 1);
            pakdata[ppos++] = isRVA ? IsChangelanguage_A : IsChangelanguage_C;
            pakdata[ppos++] = isRVA ? lockflag_A : lockflag_C;
            Array.Copy(isRVA ? password_A : password_C, 0, pakdata, ppos, 4);
            ppos += 4;
            Array.Copy(m_DeviceName, 0, pakdata, ppos, LEN_DEVN);
            ppos += LEN_DEVN;
            Array.Copy(m_ChanControlFlag, 0, pakdata, ppos, MAX_CH);
            ppos += MAX_CH;
            Array.Copy(m_RoutingEnableFlag, 0, pakdata, ppos, MAX_ROUTE);
            ppos += MAX_ROUTE;
            pakdata[ppos++] = m_McuVer;
            pakdata[ppos++] = (IsScreenSaver == 1) ? (byte)0x1 : (byte)0;
            // 改语言标志只随一个数据包发出一次
            IsChangelanguage_A = 0xff;
            IsChangelanguage_C = 0xff;
            return pakdata;
        }
    }
}
