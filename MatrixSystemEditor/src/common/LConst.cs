using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// 系统支持的设备类型
    /// </summary>
    public enum DEVE_TYPE
    {
        DEVE_MATRIX,
        DEVE_RVC,
        DEVE_RPM,
    }

    /// <summary>
    /// 授权密码 类型
    /// </summary>
    public enum RWLockPwdType
    {
        LockPWD_Read = 105,//read
        LockRWD_Write = 106,//write
    }

    /// <summary>
    /// 硬件消息处理 账号名 address
    /// </summary>
    public enum InfoType
    {
        /// <summary>
        /// 账号名
        /// </summary>
        DeviceNameType=1,
        /// <summary>
        /// 账像ID
        /// </summary>
        DevcieIDType=2,
    }

    /// <summary>
    /// Step numbers 0 to 6 are declared out of numeric order, so rely on each value rather than on
    /// position.
    /// </summary>
    public static class LConst
    {
        public const string  DefalutLocalIP = "127.0.0.1";
        public const int SLEEPT =300;//更新进度用的 count in
        public const int SLEEPS =150;//更新进度用的 count out
        public const int PG_SearchDev = 0; //更新进度用的 
        public const int PG_DevicePreset = 3;//更新进度用的 
        public const int PG_NetDante = 2;//更新进度用的 
        public const int PG_DspConfig = 1; //更新进度用的

        public const int PG_RemotCtSet = 4;//更新进度用的
        public const int PG_RVC = 5;//更新进度用的

        public const int PG_ErroList = 6;//更新进度用的

        /// <summary>
        /// 65535 is the largest UInt16 value, kept here as an int.
        /// </summary>
        public const int InvalidID = UInt16.MaxValue;

        //关闭resend timer
        public const int PCMD_CloseResendTimer = 1000;/// <summary>
        /// scan
        /// </summary>
        public const int PCMD_ONScan = 1001;/// <summary>
        /// 公共方法 -临时 分机上下线 获得主机分机状态
        /// 统一进行主机分机tcp显示 ,并记录主机search 后的 分机 信息
        /// </summary>
        public const int PCMD_FinalCheck = 888;/// <summary>
        /// 连接成功以后 查看硬件当前状态 -天线数目 呼叫状态
        /// </summary>
        public const int PCMD_ONConnectCheck = 1002;/// <summary>
        /// 装载预设值涉及天线音量 导入
        /// </summary>
        public const int PCMD_Presets_loading = 11003;/// <summary>
        /// 装载预设值涉及天线音量 导出
        /// </summary>
        public const int PCMD_Presets_Export = 11004;/// <summary>
        /// 检查数据接收
        /// </summary>
        public const int PCMD_ACKLoop = 1005;/// <summary>
        /// udp广播tcp消息包 notif 硬件 当前ack的status
        /// </summary>
        public const int PCMD_NotifACKStatus = 3333; 
        public const int PCMD_LoadExportMemory = 3331;
        public const int PCMD_NotifReset_CaseReset = 3334;
        //更新uiliveStatus
        public const int PCMD_UpdateCommLed = 3335;
        public const int PCMD_NoteTCPMainDevPrompt = 3336;//提示主机创建,连接过程中使用到了此命令 producing hardwarestatehints 
        public const int PCMD_AckLoopTrigger = 3337;
        public const int MainWindow_MSG_Transfer = 1537;
        public const int PresetConfig_MSG_Transfer = 1298;

        /// <summary>
        /// Inside brackets \b is the backspace character, not a word boundary. Up to 8 characters,
        /// and a dot is allowed here only.
        /// </summary>
        public static bool RegCheckIniputMaxDB(String input)
        {
            return Regex.IsMatch(input, @"^[a-zA-Z\d-\b\s.]{1,8}$");
        }
        /// <summary>
        /// Removes only the last character, so it expects to run after each keystroke. One run of
        /// this method shortens pasted text by a single character. Empty text also fails the {1,8}
        /// match but is left empty.
        /// </summary>
        public static void inputCheckValid_dbInput(TextBox tb)
        {
            if (!LConst.RegCheckIniputMaxDB(tb.Text))
            {
                if (tb.Text!=null&&tb.Text.Length >= 1)
                {
                    //正则判断 已输入字符串 有误 修正后续字符串 
                    String str = tb.Text.Substring(0, tb.Text.Length - 1);
                    tb.Text = str;
                    // Keeps the caret at the end after Text is replaced.
                    tb.SelectionStart = str.Length;
                }
                // Focus is returned on every failed match, including empty input.
                tb.Focus();
            }
        }
        /// <summary>
        /// 帐号校验 最多16位
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool RegCheckIniputMax16(String input)
        {
            return Regex.IsMatch(input, @"^[a-zA-Z\d-\b\s]{1,16}$");
        }
      
        /// <summary>
        /// 授权锁密码限制 只允许 数字 或 数字字母混拼 最多4位
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool RegCheckInputPwdMax4(String input)
        {
            // Letters and digits only, 1 to 4 characters; no spaces here, unlike the name checks.
            return Regex.IsMatch(input, @"^[a-zA-Z\d]{1,4}$");
        }
        /// <summary>
        /// PasswordBox has no SelectionStart, so only the last character is dropped.
        /// </summary>
        public static void inputPwdCheckValid4(PasswordBox tb)
        {
            if (!LConst.RegCheckInputPwdMax4(tb.Password))
            {
                if (tb.Password != null && tb.Password.Length >= 1)
                {
                    //正则判断 已输入字符串 有误 修正后续字符串 
                    String str = tb.Password.Substring(0, tb.Password.Length - 1);
                    tb.Password = str;
                }
                tb.Focus();
            }
        }
        /// <summary>
        /// Same trim rule as inputCheckValid_dbInput, with a limit of 16 characters and no dot
        /// allowed.
        /// </summary>
        public static void inputCheckValid16(TextBox tb)
        {
            if (!LConst.RegCheckIniputMax16(tb.Text))
            {
                if (tb.Text != null && tb.Text.Length >= 1)
                {
                    //正则判断 已输入字符串 有误 修正后续字符串 
                    String str = tb.Text.Substring(0, tb.Text.Length - 1);
                    tb.Text = str;
                    tb.SelectionStart = str.Length;
                }
                tb.Focus();
            }
        } 
        /// <summary>
        /// 帐号校验 最多32位
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool RegCheckIniputMax32(String input)
        {
            return Regex.IsMatch(input, @"^[a-zA-Z\d-\b\s]{1,32}$");
          
        }
        /// <summary>
        /// Same trim rule, with a limit of 32 characters.
        /// </summary>
        public static void inputCheckValid32(TextBox tb)
        {
            if (!LConst.RegCheckIniputMax32(tb.Text))
            {
                if(tb.Text!=null&&tb.Text.Length>=1)
                { //正则判断 已输入字符串 有误 修正后续字符串 
                    String str = tb.Text.Substring(0, tb.Text.Length - 1);
                    tb.Text = str;
                    tb.SelectionStart = str.Length;
                }
                tb.Focus();
            }
        }

        public static String PresetConfigGUIClass = "PresetConfigWinPage";
    }
}
