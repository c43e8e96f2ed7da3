/*
 * Holds the numeric message IDs that route window messages to each GUI class, and the device
 * function codes.
 */
namespace MatrixSystemEditor.common
{
    /// <summary>
    /// 窗口消息的 GUI 类号 (即该窗口收到的消息号) 与设备功能码。
    /// </summary>
    public static class MatrixCMD
    {
        public const int RVAGUIClass = 1280;
        public const int DSPPageGUIClass = 1281;
        public const int RPMGUIClass = 1284;
        public const int RIOUIClass = 1287;
        public const int RVCUIClass = 1288;
        public const int RVC100DUIClass = 1289;
        /// <summary>
        /// Tied to LConst.MainWindow_MSG_Transfer, so the main window's class number follows that
        /// constant.
        /// </summary>
        public const int CMainWindowGUIClass = LConst.MainWindow_MSG_Transfer;
        public const int LoadLEDGUIClass = 1799;

        public const int F_RPM200_Name = 150;           //RPM200 包 I：设置与名称
        public const int F_RPM200_ZoneSetting = 151;    //RPM200 包 II：分区 0-31
        public const int F_RPM200_ZoneSetting2 = 152;   //RPM200 包 II：分区 32-63

        /// <summary>
        /// The values are set explicitly, so casting a member to int gives its function code.
        /// </summary>
        public enum CUCMD
        {
            Q_U_RVC1000Parameter = 93,          //保存面板数据
            C_O_RVC1000ReceiveCurrnece = 96,    //收到当前面板数据
        }

        public enum OSSPECIALCMD
        {
            OS_O_DevStatusNotifyInd = 82,       //设备状态通知
            OS_M_DevNmaeUpdateREQ = 89,         //设备信息 (名称) 更新
        }
    }
}
