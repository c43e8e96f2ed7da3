using CommLibrary;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// 窗口消息：发给本进程内按界面类登记的 MessageReceiver。hcmd → preWph，lcmd → preWpl，devID → midWPL
    /// </summary>
    public static partial class CMDSender
    {
        public static void sendMsgWithoutData(int guiClass, int msg, int hcmd, int lcmd, int devID)
        {
            sendMsg(guiClass.ToString(), msg, null, hcmd, lcmd, devID);
        }

        public static void sendMsgWithData(int guiClass, int msg, byte[] data, int hcmd, int lcmd, int devID)
        {
            sendMsg(guiClass.ToString(), msg, data, hcmd, lcmd, devID);
        }

        public static void sendMSG_WithoutData_toMainWin(int hcmd, int lcmd)
        {
            sendMsgWithoutData(MatrixCMD.CMainWindowGUIClass, LConst.MainWindow_MSG_Transfer, hcmd, lcmd, 0);
        }

        public static void sendMSG_noteto_MainWindow(byte[] data, int hcmd)
        {
            sendMsgWithData(MatrixCMD.CMainWindowGUIClass, LConst.MainWindow_MSG_Transfer, data, hcmd, 0, 0);
        }

        public static void sendMSG_WithoutData_toPresetConfigWin(int hcmd, int lcmd)
        {
            sendMsg(LConst.PresetConfigGUIClass, LConst.PresetConfig_MSG_Transfer, null, hcmd, lcmd, 0);
        }

        /// <summary> 设备名称已改：DSP 页面收到后刷新名称（与 MainWindow.sendMSG_note_MatrixAVIII 同一通道） </summary>
        public static void sendMSG_note_ChangeDevName(int hcmd, int lcmd)
        {
            sendMsgWithoutData(MatrixCMD.DSPPageGUIClass, MatrixCMD.DSPPageGUIClass, hcmd, lcmd, 0);
        }

        private static void sendMsg(string guiClass, int msg, byte[] data, int hcmd, int lcmd, int devID)
        {
            COPYDATASTRUCT cds = new COPYDATASTRUCT { preWph = hcmd, preWpl = lcmd, midWPL = devID };
            MessageReceiver.send(guiClass, msg, cds, data);
        }
    }
}
