/*
 * Collects the small enums and constant groups shared across pages: modules targeted by renaming,
 * device type IDs, field lengths, device IDs, sync message codes, search modes, and the module and
 * header numbers for command messages.
 */
namespace MatrixSystemEditor.common
{
    /// <summary> 改名命令所针对的设备 </summary>
    public enum ModuleRVAS
    {
        /// <summary>
        /// No values are set explicitly, so the members are numbered 0..4 in declaration order.
        /// </summary>
        MRVA,
        MRVC,
        MRIO,
        MRVC100D,
        RPM,
    }

    /// <summary> 设备类型 (AppID / MachineID) </summary>
    public enum MatrixDevice
    {
        StreamingAudioDecoder = 6,          //A8
        RemoteParameterManagement = 8,      //RPM200
        RemoteVolumeControl = 9,            //RVC1000
        RemoteVolumeControlAndAudio = 10,   //RVA200
        RioConfig = 11,                     //RIO200
        RemoteVolumeControl100D = 33,       //RVC100D
    }

    public enum MatrixFieldLength
    {
        /// <summary>
        /// Takes its value from IOCommon.LEN_DEVN, so the name length is defined in one place.
        /// </summary>
        NameLen = commom.IOCommon.LEN_DEVN,  //设备名称长度
    }

    /// <summary> 设备 ID (与主窗口菜单的 Tag 相同) </summary>
    public enum CMsgDevID
    {
        ID_6 = 6,       //A8
        ID_7 = 7,
        ID_8 = 8,       //RPM200
        RVC1000 = 9,
        RVA200 = 10,
        RIO200 = 11,
        RVC100D = 33,
        ID_34 = 34,     //RD-100EX
    }

    /// <summary> 窗口之间的同步消息 </summary>
    public static class SyncEventCode
    {
        public const int SEARCH_DEVICE = 135;                       //主窗口切到设备搜索页
        /// <summary>
        /// Shares its value with LConst.PCMD_ONScan.
        /// </summary>
        public const int ON_LINE_WIN_Msg = LConst.PCMD_ONScan;      //在线设备窗口的刷新消息
    }

    public static class SearchOffMode
    {
        public const int STOP_REFRESH = 0;
        public const int SYNC_ALL_SET_INFORMATON = 1;
    }
}

namespace MatrixSystemEditor.ViewModels
{
    /// <summary> Messenger 的模块号与消息头 </summary>
    public enum ViewModelID
    {
        /// <summary>
        /// ViewModelID.cmdModule and UIHeader.CmdModuleMsg both equal 3.
        /// </summary>
        cmdModule = 3,
    }

    public enum UIHeader
    {
        CmdModuleMsg = 3,
    }
}
