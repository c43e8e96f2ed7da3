/*
 * Represents one row of the device list as a bindable object: each property setter stores the
 * value and raises PropertyChanged so bound views refresh. It also tracks two timeouts. The first
 * is a missed-heartbeat counter that doAckTimeStep raises, resetAckTimes clears, and isAckOffLine
 * compares with MAX_ACK_TIMES. The second is a TimeStepWatch that guards preset loading and
 * saving. ackJudge turns the heartbeat result into the Status light, and
 * isStillLoading_orSavingProces marks a stuck load or save as offline.
 */
using System.Windows.Controls;
using MatrixSystemEditor.commom;
using MatrixSystemEditor.Controls;
using MatrixSystemEditor.Language;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// 设备列表中的一行：一台扫描到 (或离线编辑时添加) 的设备。
    /// </summary>
    public class NDevInfo : DanteLib.NotificationObject
    {
        public const int MAX_ACK_TIMES = 3;     //连续这么多次心跳没有回应即视为离线

        private string m_strDevName = "";
        private string m_IpAddress = "";
        private int m_DeviceID;
        private int m_MachineID;
        private string m_status = "";
        private string m_PositionInfo = "";
        private bool m_IsSelected;
        private bool m_IsLocalDevice;
        private int m_ackTimes;
        private Image m_devOutLook;
        /// <summary>
        /// Watchdog for preset load/save; doTimeStep advances it and isInvalid queries it.
        /// </summary>
        private TimeStepWatch m_timeWatch = new TimeStepWatch();

        public byte[] pFirmwareVer = new byte[2];
        public byte[] pDevSNONumber;
        public bool isConnected;
        public bool HaveSameIDEnable = true;    //同一 ID 出现在不同 IP 上时为 false
        public int AckIndex;                    //搜索页收到其它设备回应的次数，收到本设备回应时清零
        public StatusControl Status;            //通信/故障指示灯
        public TextBox edboxDevName;            //改名时的输入框

        /// <summary>
        /// The setters raise PropertyChanged even when the value is unchanged.
        /// </summary>
        public string strDevName
        {
            get { return m_strDevName; }
            set { m_strDevName = value; NotifyPropertyChanged("strDevName"); }
        }

        public string IpAddress
        {
            get { return m_IpAddress; }
            set { m_IpAddress = value; NotifyPropertyChanged("IpAddress"); }
        }

        public int DeviceID
        {
            get { return m_DeviceID; }
            set { m_DeviceID = value; NotifyPropertyChanged("DeviceID"); }
        }

        public int MachineID
        {
            get { return m_MachineID; }
            set { m_MachineID = value; NotifyPropertyChanged("MachineID"); }
        }

        public string status
        {
            get { return m_status; }
            set { m_status = value; NotifyPropertyChanged("status"); }
        }

        public string PositionInfo
        {
            get { return m_PositionInfo; }
            set { m_PositionInfo = value; NotifyPropertyChanged("PositionInfo"); }
        }

        public bool IsSelected
        {
            get { return m_IsSelected; }
            set { m_IsSelected = value; NotifyPropertyChanged("IsSelected"); }
        }

        // true: 数据只在本地 (离线或未收到设备回应)
        public bool IsLocalDevice
        {
            get { return m_IsLocalDevice; }
            set { m_IsLocalDevice = value; NotifyPropertyChanged("IsLocalDevice"); }
        }

        public Image devOutLook
        {
            // Created on first access and reused afterwards, so this never returns null.
            get { return m_devOutLook ?? (m_devOutLook = new Image()); }
        }

        public StatusControl statusControl
        {
            get { return Status; }
        }

        public bool isValidDevice
        {
            // A device counts as usable only if it has a real ID and that ID is not shared with
            // another IP.
            get { return DeviceID != LConst.InvalidID && HaveSameIDEnable; }
        }

        public bool isValidA8Machine
        {
            get { return MachineID == 6 && isValidDevice; }
        }

        public bool isSameDevice(NDevInfo other)
        {
            // Identity ignores IP and name, so the same IDs at a new address count as the same
            // device.
            return MachineID == other.MachineID && DeviceID == other.DeviceID;
        }

        public void setDeviceName(string name)
        {
            strDevName = name;
        }

        #region 心跳
        // 每发一次心跳检查记一次，收到回应时 resetAckTimes 清零
        public void doAckTimeStep()
        {
            // Not capped, so the device stays offline until resetAckTimes runs.
            m_ackTimes++;
        }

        public void resetAckTimes()
        {
            m_ackTimes = 0;
            AckIndex = 0;
        }

        public bool isAckOffLine()
        {
            // Example: with 0 to 2 missed checks the device reports online; the third makes it
            // offline.
            return m_ackTimes >= MAX_ACK_TIMES;
        }

        // 按心跳结果刷新通信指示灯
        public void ackJudge()
        {
            // Without an attached Status control nothing is shown, but the counter is still kept.
            if (Status != null)
            {
                Status.CommStatus = isAckOffLine() ? Lib.Controls.LED_Status.LED_Red : Lib.Controls.LED_Status.LED_Green;
            }
        }
        #endregion

        #region 预设加载/保存看门狗
        public void doTimeStep()
        {
            m_timeWatch.doTimeStep();
        }

        public bool isInvalid()
        {
            return m_timeWatch.isInvalid();
        }

        // 看门狗超时：仍在加载或保存中的设备标记为离线
        public void isStillLoading_orSavingProces()
        {
            // Compares the displayed status with the localized strings, so it matches only a
            // status set from the same strings in the current language. Any other status is left
            // unchanged.
            if (status == LocalizationXamlManager.GetString("LoadingDataName") ||
                status == LocalizationXamlManager.GetString("SavingName"))
            {
                status = LocalizationXamlManager.GetString("OffLineName");
            }
        }
        #endregion
    }
}
