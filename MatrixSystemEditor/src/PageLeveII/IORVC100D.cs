/*
 * Holds one device's editable settings and converts them to and from a fixed byte packet:
 * language, lock, password, page flags, device name, per-channel flags and names, NET routing
 * flags, MCU version and screen saver. The constructor sizes every array and then fills in
 * defaults through SetDefault. getPacakgeOfData writes the fields in a fixed order, and
 * loadPacakge reads them back in that same order, so the two must always change together. copy
 * moves the same settings from one instance to another. The change-language byte is one-shot: it
 * goes into a packet and is then reset to 0xff.
 */
using System;

namespace MatrixSystemEditor.PageLeveII
{
    [Serializable]
    public class IORVC100D : commom.IOCommon
    {
        /// <summary>
        /// Splits the 24-entry channel arrays. Indexes 0–11 are inputs and 12–23 are outputs, as
        /// the IN and OUT default names in SetDefault show.
        /// </summary>
        public const int MAX_CH = 12;//二级编辑IO的最大通道数
        /// <summary>
        /// Holds 24 names of 20 bytes each. The defaults fill only the first 10 bytes with
        /// space-padded ASCII and set the rest to zero.
        /// </summary>
        public byte[][] m_ChanControlName;  // 通道备注名称

        /// <summary>
        /// SetDefault sets each entry to 1 and copy copies it, but it is never written to or read
        /// from the packet.
        /// </summary>
        public byte[] m_RoutingEnableFlag;   //通道路由使能标志。
        public byte[] m_ChanControlFlag;     //通道参数标志

        public byte[] m_NETRoutingEnableFlag;  //通道额外路由

        public byte[] pageFlag; //页面控制标志
        public byte[] password;
        /// <summary>
        /// Is allocated here, but it is not serialized and copy does not copy it.
        /// </summary>
        public byte[] Firstpassword;
        public byte lockflag;//!< 锁定标志，先于页码标志
        public byte IsScreenSaver; //!< 屏保标志
        public byte IsChangelanguage;
        public byte language =1; //!< 语言设置
        public IORVC100D()
        {
            AppID = 33;

            m_ChanControlName = new byte[24][];
            m_ChanControlFlag = new byte[24];
            password = new byte[4];
            Firstpassword = new byte[4];
            pageFlag = new byte[3];
            pageFlag[0] = 0x1;
            for (var i = 0; i < 24; i++)
            {
                m_ChanControlName[i] = new byte[20];
            }
            // 0xff is the idle value of the change-language byte, and getPacakgeOfData restores it
            // after each packet.
            IsChangelanguage = 0xff;
            m_RoutingEnableFlag = new byte[MAX_CH];
            m_NETRoutingEnableFlag = new byte[8];

            // Sets the packet size. The layout written by getPacakgeOfData uses 524 bytes plus
            // LEN_DEVN, and it must not exceed this size.
            len_sence = 544;
            sFileFilter = "M-800RCT File(*.RCT)|*.RCT";
            sFileName = "RCT";
            SetDefault();
        }
        public static string FileFilter = "M-800RCT File(*.RCT)|*.RCT";
        public static string FileExeName = "RCT";
        //补空格
        public static string AddStringLenth(string sourceStr, int maxlenth)
        {
            string returnstr = sourceStr;
            // Appends spaces up to maxlenth, and a longer source comes back unchanged. For
            // example, "IN01" with maxlenth 10 gets six spaces.
            for (var i = 0; i < maxlenth - sourceStr.Length; i++)
            {
                returnstr += " ";
            }
            return returnstr;
        }
        public void SetDefault()
        {
            setDevName(Lib.Controls.LocalizationXamManager.GetString("RVC100DName"));

            IsChangelanguage = 255;
            language = 1;
            lockflag = 0;
            IsScreenSaver = 1;
            for (int i = 0; i < MAX_CH; i++)
            {
                // Inputs default to 0x11, while outputs (12–23) get 0x01 in the next loop.
                m_ChanControlFlag[i] = 0x11;
            }
            for (int i = MAX_CH; i < 24; i++)
            {
                m_ChanControlFlag[i] = 0x01;
            }
            for (int i = 0; i < 8; i++)
            {
                m_NETRoutingEnableFlag[i] = 1;
            }

            pageFlag[0] = 1; pageFlag[1] = 1; pageFlag[2] = 1;

            for (int i = 0; i < MAX_CH; i++)
            {
                // Padding to exactly 10 characters makes GetBytes return the 10 bytes copied next.
                // For example, i=0 gives "IN01" followed by six spaces.
                byte[] ccname = System.Text.Encoding.ASCII.GetBytes(AddStringLenth("IN" + (i + 1).ToString("00"), 10));
                for (int j = 0; j < 10; j++)
                {
                    m_ChanControlName[i][j] = ccname[j];
                }
                for (int j = 10; j < 20; j++)
                {
                    m_ChanControlName[i][j] = 0;
                }

            }
            for (int i = MAX_CH; i < 24; i++)
            {
                // i - 11 numbers the outputs from 1, so i=12 gives "OUT01" and i=23 gives "OUT12".
                byte[] ccname = System.Text.Encoding.ASCII.GetBytes(AddStringLenth("OUT" + (i - 11).ToString("00"), 10));
                for (int j = 0; j < 10; j++)
                {
                    m_ChanControlName[i][j] = ccname[j];
                }
                for (int j = 10; j < 20; j++)
                {
                    m_ChanControlName[i][j] = 0;
                }
            }

            for (int i = 0; i < MAX_CH; i++)
            {
                m_RoutingEnableFlag[i] = 1;
            }
            for (int i = 0; i < 8; i++)
            {
                m_NETRoutingEnableFlag[i] = 1;
            }
        }

        public string nameofDevice()
        {
            // Trim removes leading and trailing whitespace from the converted name.
            return CommLibrary.UtilCover.BytesToString(m_DeviceName, 16, false).Trim();
        }

        /// <summary>
        /// Copies settings from mIORV, and a null argument does nothing. IsChangelanguage takes the
        /// parameter rather than the source's value, so by default it becomes 0xff. Firstpassword,
        /// AppID and len_sence keep their current values.
        /// </summary>
        public void copy(IORVC100D mIORV, byte ischangelanguage = 0xff)
        {
            if (mIORV != null)
            {
                DevID = mIORV.DevID;
                m_McuVer = mIORV.m_McuVer;
                sFileFilter = mIORV.sFileFilter;
                sFileName = mIORV.sFileName;
                language = mIORV.language;
                lockflag = mIORV.lockflag;
                Array.Copy(mIORV.pageFlag, pageFlag, 3);
                IsScreenSaver = mIORV.IsScreenSaver;
                Array.Copy(mIORV.password, password, 4);
                IsChangelanguage = ischangelanguage;
                Array.Copy(mIORV.m_DeviceName, m_DeviceName, LEN_DEVN);
                for (int i = 0; i < 24; i++)
                {
                    Array.Copy(mIORV.m_ChanControlName[i], m_ChanControlName[i], 20);
                }

                Array.Copy(mIORV.m_RoutingEnableFlag, m_RoutingEnableFlag, MAX_CH);
                Array.Copy(mIORV.m_ChanControlFlag, m_ChanControlFlag, 24);
                Array.Copy(mIORV.m_NETRoutingEnableFlag, m_NETRoutingEnableFlag, 8);
            }
        }
        //从pacakage中读出要保存的数据
        public override bool loadPacakge(byte[] m_data, bool isRecall = false, bool IsCheckData = false)
        {
            // With IsCheckData, check_cs is the XOR of the packet built from the state before
            // loading, and check_cs1 is the same value after loading; the method returns whether
            // the two match. Without IsCheckData both stay 0 and the result is true. Building the
            // packet also resets IsChangelanguage to 0xff.
            int check_cs = 0;
            if (IsCheckData)
            {
                //计算校验和
                byte[] pakdata = getPacakgeOfData();
                check_cs = 0;
                for (var i = 0; i < pakdata.Length; i++)
                {
                    check_cs = check_cs ^ pakdata[i];
                }
            }


            int index = 0;
            int startindex = 0;
            if (isRecall == true)
            {
                // A recalled buffer carries 11 extra leading bytes.
                startindex = 11;
            }
            // Skips the change-language byte at packet offset 0, which is never read back.
            // Language therefore comes from m_data[1], or from m_data[12] when isRecall is set.
            startindex += 1;
            language = m_data[startindex++];
            lockflag = m_data[startindex++];
            index = 0;
            for (; index < 4; index++)
            {
                password[index] = m_data[startindex++];
            }
            index = 0;
            for (; index < 3; index++)
            {
                pageFlag[index] = m_data[startindex++];
            }
            index = 0;
            for (; index < LEN_DEVN; index++)
            {
                m_DeviceName[index] = m_data[startindex++];
            }
            index = 0;
            for (; index < MAX_CH; index++)
            {
                m_ChanControlFlag[index] = m_data[startindex++];
            }
            index = 0;
            for (; index < 8; index++)
            {
                m_NETRoutingEnableFlag[index] = m_data[startindex++];
            }
            index = 0;
            // Output flags (12–23) come after the NET routing flags, matching the write order in
            // getPacakgeOfData.
            for (; index < MAX_CH; index++)
            {
                m_ChanControlFlag[MAX_CH + index] = m_data[startindex++];
            }
            index = 0;
            for (; index < 24; index++)
            {
                for(var nametemp=0;nametemp<20;nametemp++)
                {
                    m_ChanControlName[index][nametemp] = m_data[startindex++];
                }
            }


            // m_data must hold every byte up to here past the start offset. A shorter buffer
            // throws IndexOutOfRangeException after the earlier fields have already been
            // overwritten.
            m_McuVer = m_data[startindex++];

            IsScreenSaver = m_data[startindex++];
            int check_cs1 = 0;
            if (IsCheckData)
            {
                //计算校验和
                byte[] pakdata = getPacakgeOfData();
                check_cs1 = 0;
                for (var i = 0; i < pakdata.Length; i++)
                {
                    check_cs1 = check_cs1 ^ pakdata[i];
                }
            }
            return (check_cs1 == check_cs) ? true : false;
        }
        // 选出要保存的数据并按照数据结构排列好
        public override byte[] getPacakgeOfData()
        {
            int index = 0;
            int ppos = 0;
            // Every field is written at a fixed offset, and the bytes left after the screen-saver
            // byte stay zero. Packet layout: byte 0 change-language flag, 1 language, 2 lock, 3-6
            // password, 7-9 page flags, then the device name, 12 input flags, 8 NET routing flags, 12
            // output flags, 24 names of 20 bytes, MCU version and screen saver. All of it must fit
            // in len_sence (544).
            byte[] pakdata = new byte[len_sence];

            pakdata[ppos++] = IsChangelanguage;
            pakdata[ppos++] = language;
            pakdata[ppos++] = lockflag;
            index = 0;
            for (; index < 4; index++)
            {
                pakdata[ppos++] = password[index];
            }
            index = 0;
            for (; index < 3; index++)
            {
                pakdata[ppos++] = pageFlag[index];
            }
            index = 0;
            for (; index < commom.IOCommon.LEN_DEVN; index++)
            {
                pakdata[ppos++] = m_DeviceName[index];
            }

            index = 0;
            for (; index < MAX_CH; index++)
            {
                pakdata[ppos++] = m_ChanControlFlag[index];
            }
            index = 0;
            for (; index < 8; index++)
            {
                pakdata[ppos++] = m_NETRoutingEnableFlag[index];
            }
            index = 0;
            for (; index < MAX_CH; index++)
            {
                pakdata[ppos++] = m_ChanControlFlag[MAX_CH + index];
            }
            index = 0;
            for (; index < 24; index++)
            {
                for(var nametemp=0;nametemp<20;nametemp++)
                {
                    pakdata[ppos++] = m_ChanControlName[index][nametemp];
                }
            }
            pakdata[ppos++] = m_McuVer;
            // Any value other than 1 is written as 0.
            pakdata[ppos++] = (IsScreenSaver == 1) ? (byte)0x1 : (byte)0;
            // Resetting after the write means a pending language change is sent in this packet
            // only. Later packets carry 0xff until the flag is set again.
            IsChangelanguage = 0xff;
            return pakdata;
        }
    }
}
