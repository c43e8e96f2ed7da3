/*
 * Holds what every device has in common: IDs, MCU version, a 20-byte name and a retry watchdog.
 * loadPacakge and getPacakgeOfData move the name in and out of a len_sence-byte scene package.
 * With IsCheckData, loadPacakge compares the package's XOR before and after loading, so it returns
 * true when the load left that checksum unchanged. Without the check it always returns true.
 */
using System;

namespace MatrixSystemEditor.commom
{
    /// <summary>
    /// 所有设备数据的基类。RIO-200 与 RD-100EX 的数据直接就是一个 IOCommon（只有名称）。
    /// </summary>
    [Serializable]
    public class IOCommon
    {
        /// <summary>
        /// Names are stored as exactly 20 bytes.
        /// </summary>
        public const int LEN_DEVN = 20;     //设备名称长度

        public int AppID;
        public int DevID;
        public byte m_McuVer;
        public byte[] m_DeviceName;
        public int len_sence = LEN_DEVN;    //场景数据包长度
        public string sFileFilter = "";
        public string sFileName = "";
        public bool IsLocalDevice;          //数据来自本地预设，尚未从设备读到
        public bool IsGetData;              //已从设备读到数据
        /// <summary>
        /// Each device object counts its own retries.
        /// </summary>
        private TimeStepWatch m_timeWatch = new TimeStepWatch();

        public IOCommon()
        {
            m_DeviceName = new byte[LEN_DEVN];
        }

        public void setDevName(string name)
        {
            // The name is encoded to exactly LEN_DEVN bytes before it is copied in.
            Array.Copy(CommLibrary.UtilCover.StringToBytes(name, LEN_DEVN), m_DeviceName, LEN_DEVN);
        }

        public string nameofDevice()
        {
            // Only the first 16 of the 20 name bytes are decoded, then spaces are trimmed.
            return CommLibrary.UtilCover.BytesToString(m_DeviceName, 16, false).Trim();
        }

        // 版本号：高 4 位为主版本，低 4 位为次版本，如 0x20 → "v2.0"
        public string kVer(byte ver)
        {
            return string.Format("v{0}.{1}", ver >> 4, ver & 0x0F);
        }

        public void doTimeStep()
        {
            m_timeWatch.doTimeStep();
        }

        public bool isInvalid()
        {
            return m_timeWatch.isInvalid();
        }

        //从pacakage中读出要保存的数据：基类只有设备名称
        public virtual bool loadPacakge(byte[] m_data, bool isRecall = false, bool IsCheckData = false)
        {
            int check_cs = IsCheckData ? xorOf(getPacakgeOfData()) : 0;
            // A recalled frame carries the same 11 header bytes that LCommand writes before its
            // data, so the name starts at offset 11.
            int startindex = isRecall ? 11 : 0;
            Array.Copy(m_data, startindex, m_DeviceName, 0, LEN_DEVN);
            int check_cs1 = IsCheckData ? xorOf(getPacakgeOfData()) : 0;
            // With IsCheckData false both sums are 0, so the result is true.
            return check_cs1 == check_cs;
        }

        public virtual byte[] getPacakgeOfData()
        {
            // Bytes after the name stay 0 up to len_sence.
            byte[] pakdata = new byte[len_sence];
            Array.Copy(m_DeviceName, pakdata, LEN_DEVN);
            return pakdata;
        }

        // 数据包的异或校验和，loadPacakge 用它判断加载前后数据是否一致
        public static int xorOf(byte[] pakdata)
        {
            // Example: {0x01, 0x03} gives 0x02; an empty array gives 0.
            int check_cs = 0;
            for (var i = 0; i < pakdata.Length; i++)
            {
                check_cs = check_cs ^ pakdata[i];
            }
            return check_cs;
        }
    }

    /// <summary>
    /// 加载/保存的看门狗：每次重发记一步，同一轮超过 MAX_TIMESTEP 步仍无结果即视为无效。
    /// 两步相隔超过 NEW_ROUND_SECONDS 秒时算作新的一轮，从头计数。
    /// </summary>
    [Serializable]
    public class TimeStepWatch
    {
        public const int MAX_TIMESTEP = 3;
        public const int NEW_ROUND_SECONDS = 60;
        private int m_timeStep;
        private DateTime m_lastStep;

        public void doTimeStep()
        {
            DateTime now = DateTime.Now;
            // m_lastStep starts at DateTime.MinValue, so the first step always begins a new round.
            if ((now - m_lastStep).TotalSeconds > NEW_ROUND_SECONDS)
            {
                m_timeStep = 0;
            }
            m_timeStep++;
            m_lastStep = now;
        }

        public bool isInvalid()
        {
            // Steps 1 to 3 in a round are allowed; the fourth makes the watch invalid until a gap
            // of more than 60 seconds.
            return m_timeStep > MAX_TIMESTEP;
        }
    }
}
