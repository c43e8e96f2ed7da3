using System;

namespace MatrixSystemEditor.commom
{
    /// <summary>
    /// RPM-200 寻呼站数据 (AppID 8)。设备数据分三包：
    /// 包 I (命令 150)：0 改语言标志, 1 锁定标志, 2-5 密码, 6-25 设备名称, 26 提示音时间,
    /// 27 话筒音量, 28 优先级, 29 主音量, 30 提示音音量, 31 最大分区号, 32 屏保, 33 MCU 版本,
    /// 34-1057 64 个分区名称 (每个 16 字节)。
    /// 包 II (命令 151 / 152)：0 分区段标志 (0x20 / 0x21), 然后 32 个分区 × 60 字节
    /// (每字节对应一台设备)，151 为分区 0-31，152 为分区 32-63。
    /// </summary>
    [Serializable]
    public class IORPM200 : IOCommon
    {
        public const int MAX_ZONE = 64;        //分区数
        public const int ZONE_PART = 32;       //每个包 II 的分区数
        public const int LEN_ZONE = 60;        //每个分区的设备字节数
        public const int LEN_ZONENAME = 16;    //分区名称长度
        /// <summary>
        /// 34 setting bytes plus 64 × 16 name bytes make 1058 bytes.
        /// </summary>
        public const int LEN_PACKI = 34 + MAX_ZONE * LEN_ZONENAME;
        /// <summary>
        /// 1 marker byte plus 32 × 60 zone bytes make 1921 bytes.
        /// </summary>
        public const int LEN_PACKII = 1 + ZONE_PART * LEN_ZONE;
        public static string fileFilter = "RPM-200 File(*.RPM)|*.RPM";
        public static string fileExeName = "RPM";

        public byte[][] m_rpmData;       //分区数据
        public byte[][] m_zoneName;      //分区名称
        public byte m_chimeTime;
        public byte m_micVolume;
        public byte m_priority;
        public byte m_masterVolume;
        public byte m_chimeVolume;
        public byte m_maxZoneSetting;    //最大分区号 (分区数 - 1)
        public byte[] password;
        public byte[] Firstpassword;
        public byte lockflag;            //!< 锁定标志
        public byte IsScreenSaver;       //!< 屏保标志
        public byte IsChangelanguage;
        [NonSerialized]
        public bool isSaving;            //正在把包 II 逐个保存到设备

        public IORPM200()
        {
            // The constructor fills every row before SetDefault, which only clears and overwrites
            // them.
            AppID = 8;
            m_rpmData = new byte[MAX_ZONE][];
            m_zoneName = new byte[MAX_ZONE][];
            for (int i = 0; i < MAX_ZONE; i++)
            {
                m_rpmData[i] = new byte[LEN_ZONE];
                m_zoneName[i] = new byte[LEN_ZONENAME];
            }
            password = new byte[4];
            Firstpassword = new byte[4];
            // len_sence reports package I's size, since getPacakgeOfData returns package I.
            len_sence = LEN_PACKI;
            sFileFilter = fileFilter;
            sFileName = fileExeName;
            SetDefault();
        }

        public void SetDefault()
        {
            // The default device name comes from the localized resource RPM200Name.
            setDevName(Lib.Controls.LocalizationXamManager.GetString("RPM200Name"));
            IsChangelanguage = 0xff;
            lockflag = 0;
            IsScreenSaver = 1;
            // 默认密码 "0000"，页面以 '0' 判断未设密码
            for (int i = 0; i < 4; i++)
            {
                password[i] = Firstpassword[i] = (byte)'0';
            }
            m_chimeTime = 0;
            m_micVolume = 0;
            m_priority = 0;
            m_masterVolume = 0;
            m_chimeVolume = 0;
            m_maxZoneSetting = 0;
            for (int i = 0; i < MAX_ZONE; i++)
            {
                Array.Clear(m_rpmData[i], 0, LEN_ZONE);
                // The "00" format gives two digits, e.g. i = 0 becomes "Zone01" and i = 63 becomes
                // "Zone64".
                Array.Copy(CommLibrary.UtilCover.StringToBytes("Zone" + (i + 1).ToString("00"), LEN_ZONENAME), m_zoneName[i], LEN_ZONENAME);
            }
        }

        public void copyAllZoneName(byte[][] zoneName)
        {
            for (int i = 0; i < MAX_ZONE; i++)
            {
                // zoneName must have 64 rows of at least 16 bytes each; only the first 16 bytes of
                // each row are copied.
                Array.Copy(zoneName[i], m_zoneName[i], LEN_ZONENAME);
            }
        }

        public void copy(IORPM200 src, byte ischangelanguage = 0xff)
        {
            if (src != null)
            {
                DevID = src.DevID;
                m_McuVer = src.m_McuVer;
                // This stays in place because loadPacakgeI skips byte 0. Building src's package
                // resets the flag on src, not on this object.
                IsChangelanguage = ischangelanguage;
                loadPacakgeI(src.getPacakgeIOfData());
                // Both halves are read without a recall header; the command constant picks which
                // 32 zones are filled.
                loadPacakgeII(src.getPacakgeIIOfData(0), false, common.MatrixCMD.F_RPM200_ZoneSetting);
                loadPacakgeII(src.getPacakgeIIOfData(1), false, common.MatrixCMD.F_RPM200_ZoneSetting2);
            }
        }

        public override bool loadPacakge(byte[] m_data, bool isRecall = false, bool IsCheckData = false)
        {
            // Load and build through the base class both use package I.
            return loadPacakgeI(m_data, isRecall, IsCheckData);
        }

        public override byte[] getPacakgeOfData()
        {
            return getPacakgeIOfData();
        }

        //包 I：设置、锁定、名称与分区名称
        public bool loadPacakgeI(byte[] m_data, bool isRecall = false, bool IsCheckData = false)
        {
            int check_cs = IsCheckData ? xorOf(getPacakgeIOfData()) : 0;
            // 第 0 字节是改语言标志，不读回
            int startindex = (isRecall ? 11 : 0) + 1;
            // Offsets follow package I: 1 lock, 2 to 5 password, 6 to 25 name, then one byte each
            // for the settings from 26 to 33.
            lockflag = m_data[startindex++];
            for (int index = 0; index < 4; index++)
            {
                password[index] = m_data[startindex++];
            }
            for (int index = 0; index < LEN_DEVN; index++)
            {
                m_DeviceName[index] = m_data[startindex++];
            }
            m_chimeTime = m_data[startindex++];
            m_micVolume = m_data[startindex++];
            m_priority = m_data[startindex++];
            m_masterVolume = m_data[startindex++];
            m_chimeVolume = m_data[startindex++];
            m_maxZoneSetting = m_data[startindex++];
            IsScreenSaver = m_data[startindex++];
            // The MCU version is taken from the package, so copy and recall overwrite m_McuVer as
            // well.
            m_McuVer = m_data[startindex++];
            // Zone names start at offset 34 (plus 11 on recall), 16 bytes each.
            for (int index = 0; index < MAX_ZONE; index++)
            {
                Array.Copy(m_data, startindex, m_zoneName[index], 0, LEN_ZONENAME);
                startindex += LEN_ZONENAME;
            }
            // Each getPacakgeIOfData call used for the check also resets IsChangelanguage.
            int check_cs1 = IsCheckData ? xorOf(getPacakgeIOfData()) : 0;
            return check_cs1 == check_cs;
        }

        public byte[] getPacakgeIOfData()
        {
            int ppos = 0;
            byte[] pakdata = new byte[LEN_PACKI];
            pakdata[ppos++] = IsChangelanguage;
            pakdata[ppos++] = lockflag;
            Array.Copy(password, 0, pakdata, ppos, 4);
            ppos += 4;
            Array.Copy(m_DeviceName, 0, pakdata, ppos, LEN_DEVN);
            ppos += LEN_DEVN;
            pakdata[ppos++] = m_chimeTime;
            pakdata[ppos++] = m_micVolume;
            pakdata[ppos++] = m_priority;
            pakdata[ppos++] = m_masterVolume;
            pakdata[ppos++] = m_chimeVolume;
            pakdata[ppos++] = m_maxZoneSetting;
            // Any screen-saver value other than 1 is sent as 0.
            pakdata[ppos++] = (IsScreenSaver == 1) ? (byte)0x1 : (byte)0;
            pakdata[ppos++] = m_McuVer;
            for (int index = 0; index < MAX_ZONE; index++)
            {
                Array.Copy(m_zoneName[index], 0, pakdata, ppos, LEN_ZONENAME);
                ppos += LEN_ZONENAME;
            }
            // 改语言标志只随一个数据包发出一次
            IsChangelanguage = 0xff;
            return pakdata;
        }

        //包 II：cmd 151 为分区 0-31，152 为分区 32-63
        public bool loadPacakgeII(byte[] m_data, bool isRecall, int cmd, bool IsCheckData = false)
        {
            // Any command other than F_RPM200_ZoneSetting2 loads zones 0 to 31.
            int part = (cmd == common.MatrixCMD.F_RPM200_ZoneSetting2) ? 1 : 0;
            int check_cs = IsCheckData ? xorOf(getPacakgeIIOfData(part)) : 0;
            // Byte 0 is the 0x20 or 0x21 marker and is skipped; the half is chosen by cmd, not by
            // that marker.
            int startindex = (isRecall ? 11 : 0) + 1;
            // Example: part 1 fills zones 32 to 63 from data bytes 1 to 1920, or 12 to 1931 on
            // recall.
            for (int index = part * ZONE_PART; index < (part + 1) * ZONE_PART; index++)
            {
                Array.Copy(m_data, startindex, m_rpmData[index], 0, LEN_ZONE);
                startindex += LEN_ZONE;
            }
            int check_cs1 = IsCheckData ? xorOf(getPacakgeIIOfData(part)) : 0;
            return check_cs1 == check_cs;
        }

        public byte[] getPacakgeIIOfData(int part)
        {
            byte[] pakdata = new byte[LEN_PACKII];
            // Part 0 gives the marker 0x20 and part 1 gives 0x21.
            pakdata[0] = (byte)(0x20 + part);
            for (int index = 0; index < ZONE_PART; index++)
            {
                // Zone part × 32 + index goes to offset 1 + index × 60, e.g. part 1, index 2 puts
                // zone 34 at offset 121.
                Array.Copy(m_rpmData[part * ZONE_PART + index], 0, pakdata, 1 + index * LEN_ZONE, LEN_ZONE);
            }
            return pakdata;
        }
    }
}
