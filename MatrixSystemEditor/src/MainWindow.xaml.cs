/*
 * Drives the editor's main window: it finds devices on the network, tracks whether each is online,
 * and loads presets into them or saves presets from them. Incoming bytes from either the TCP
 * client (NetCilent) or the UDP client (NetUdpClient) go one at a time into recByte. recByte
 * frames and checksums them and hands each whole packet to convertData, which dispatches on the
 * function code to the shared CMatrixData model and posts window messages to the device pages
 * through CMDSender. SystemWatchDog ticks every 3 seconds and sends heartbeat probes and online
 * checks; the flags scanSendAckTimer, ackCheckLoopTimer and checkBegin gate that work, and
 * setAckLoop and PCMD_AckLoopTrigger messages switch them. Load and save each open a
 * PresetConfigWindow and set isLoadAllRunning or isRecallAllRunning, and the window's finish
 * callbacks clear those flags again. While CMatrixData.isLoadingSaving or
 * CMatrixData.OXLoadSaveOffLine is set, the receive path and the heartbeat stand down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Net.Sockets;
using System.Threading;

using DanteLib;
using MatrixSystemEditor.common;
using MatrixSystemEditor.PaageLeveI;
using MatrixSystemEditor.ConfigWindows;
using System.Diagnostics;
using MatrixSystemEditor.commom;
using MatrixSystemEditor.PageLeveII;
using CommLibrary;
using MahApps.Metro.Controls;
using System.IO;
using System.ComponentModel;
using MatrixSystemEditor.Scanner;
using Lib.Controls;
using System.Windows.Threading;
using WPFLocalization;
using MatrixSystemEditor.Language;
using MatrixSystemEditor.Properties;
using MatrixSystemEditor.ViewModels;
using CSFileIO;
using Microsoft.Win32;
using System.Runtime.InteropServices;


using System.Threading.Tasks;


namespace MatrixSystemEditor
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        #region 全局变量
        /// <summary>
        /// Page shown for page index 1. initGUI creates it from Window_Loaded, so it is null before
        /// that.
        /// </summary>
        public DeviceConfigPage deviceConfigPage;

        /// <summary>
        /// Read only when the window is closing: if it is true and the window is not in offline
        /// mode, MetroWindow_Closing asks whether to save first. loadPresetList resets it to false.
        /// </summary>
        public bool haveChanegPreset = false;

        /// <summary>
        /// Set true by onCommuteConnected, and false on disconnect and in initalPrimally.
        /// </summary>
        public bool isConnected = false;

        /// <summary>
        /// Target address that setConnectStatus tries to reach. RefreshDevicePageList fills it from
        /// the first row with machine ID 6, and onCommuteConnected fills it with the address
        /// actually reached. It is emptied again when a connect attempt throws.
        /// </summary>
        public string _connectIP = string.Empty;

        // Dante 设备
        public bool IsDanteEnable = false;

        public List<byte> cut_recCmd = new List<byte>();

        public List<CDeviceInfo> devList = new List<CDeviceInfo>();

        /// <summary>
        /// Cleared at the end of Window_Loaded, so it stays true only while the window is first
        /// being built.
        /// </summary>
        public bool IsFirstLoad = true;

        // 接受信息数据
        public List<byte> m_recCmd = new List<byte>();
        private Dictionary<string, List<byte>> cut_byte = new Dictionary<string, List<byte>>();

        /// <summary>
        /// Chooses which branch recallAllFinish takes: false writes the recalled data to the stored
        /// PresetUrl with no prompt, and true opens a save dialog first.
        /// </summary>
        private bool isSaveAs = true;

        /// <summary>
        /// Per-model ack counters, keyed by machine ID: 8 for RPM200, 9 for RVC1000, 10 for RVA200,
        /// 11 for RIO200 and 33 for RVC100D. A scan reply or a function-82 ack from that machine ID
        /// resets the counter to 0.
        /// </summary>
        public static int ackStatus_RPM200 = 0;
        public static int ackStatus_RIO200 = 0;
        public static int ackStatus_RVC1000 = 0;
        public static int ackStatus_RVC100D = 0;
        public static int ackStatus_RVA200 = 0;

        // 第一页面
        private SaveFileDialog saveFileDialog = new SaveFileDialog();

        /// <summary>
        /// Created lazily on the first disconnect notice and reused for every later one.
        /// </summary>
        public DisconnnectWin mNoteDisconWin;
        /// <summary>
        /// One-shot 10-second timer that starts after a save completes. When it ticks,
        /// stopTimer_Tick tells the config window to show that it has finished and stamps
        /// loadingFinishTime.
        /// </summary>
        private DispatcherTimer RecallStopTimer = new DispatcherTimer();

        /// <summary>
        /// True while a preset is being pushed into the devices. While it is set, convertData sends
        /// ack packets to LoadsendFinishedData, which clears this flag once CMatrixData's ioCommons
        /// list is empty.
        /// </summary>
        public bool isLoadAllRunning = false;
        /// <summary>
        /// True while device data is being read back for a save. While it is set, convertData
        /// forwards data packets to LoadPresetData, and recallAllFinish clears it.
        /// </summary>
        public bool isRecallAllRunning = false;

        /// <summary>
        /// Window to return to: modeSelect_Click sets its backModeSelect flag and shows it again.
        /// </summary>
        public FirstWindow parentWindow;

        /// <summary>
        /// Singleton device-list page set in initGUI. Most handlers here dereference it without a
        /// check, so they expect Window_Loaded to have run first.
        /// </summary>
        public SeachDevicePage searchDevPage;

        // 系统监视狗Timer
        private DispatcherTimer SystemWatchDog = new DispatcherTimer();

        // 尝试连接Timer
        private DispatcherTimer TryConnectWatchDog = new DispatcherTimer();

        private const int MinscanpackLen = 38;

        /// <summary>
        /// One-shot guard for a load or save. The interval is recomputed from the device count each
        /// time, and on the tick it sends PCMD_FinalCheck if the config window is still processing.
        /// </summary>
        private DispatcherTimer watchLoadSaveTimer = null;

        /// <summary>
        /// Third gate on the heartbeat, next to scanSendAckTimer and ackCheckLoopTimer. setAckLoop,
        /// beginCheck and a one-byte PCMD_NotifACKStatus message set it.
        /// </summary>
        public bool checkBegin = false;

        #endregion 全局变量结束

        /// <summary>
        /// Exists only while its modal dialog is open in mItemConfigId_Click, and is set back to
        /// null afterwards.
        /// </summary>
        ConfigWindows.DeviceIdConfigWindow deviceIdConfigWindow;

        /// <summary>
        /// Counts scan packets that get past the power-off check in iRead_ScanDevPack.
        /// </summary>
        private int devScanNum = 0;

        /// <summary>
        /// haveLoadPreset enables the Save menu through loadPresetList, and haveLoadPresetName is
        /// the name that Save and closing with "Yes" reuse.
        /// </summary>
        private bool haveLoadPreset = false;
        private string haveLoadPresetName = "";
        /// <summary>
        /// Set by modeSelect_Click so that closing the window returns to mode selection: Closed
        /// then skips Environment.Exit, and Closing never cancels.
        /// </summary>
        private bool isModeSelect = false;
        /// <summary>
        /// Sources for the device combo boxes, indexed by SelectedIndex in
        /// cbxDevList_SelectionChanging. onCommuteConnected fills the matrix list and
        /// showDeviceList fills the RPM list.
        /// </summary>
        private List<NDevInfo> m_matrixSeriesDevList = null;
        private List<NDevInfo> m_rpmSeriesDevList = null;
        private List<NDevInfo> m_rvcSeriesDevList = null;

        //WM_COPYDATA
        private MessageReceiver main_MsgRecver = null;
        //网络音频连接页面
        private NetworkAudioRouting netDantePage = null;
        
        /// <summary>
        /// Names that SaveAs_DevicesPreset_Click compares against to reject a preset name it
        /// already holds.
        /// </summary>
        private List<string> presetList = new List<string>();
        /// <summary>
        /// Counts TryConnectWatchDog ticks. On the fifth tick with no TCP link, the retry stops and
        /// the counter returns to 0.
        /// </summary>
        private int xConnectCounter = 0;

        public int rxCount;
        private int txCount;

        /// <summary>
        /// Used together in SystemWatchDog_Tick: a disconnect notice needs more than 20 seconds of
        /// silence after more than 3 packets received.
        /// </summary>
        public const int MaxTotalSeconds = 20;
        public const int MinConnConfirmFlag = 3;

        /// <summary>
        /// Heartbeat gates that SystemWatchDog_Tick reads. These are plain flags, not timers;
        /// setAckLoop, pauseLedSwitch and clearTimer switch them.
        /// </summary>
        public bool scanSendAckTimer;
        public bool ackCheckLoopTimer;
        /// <summary>
        /// Becomes true once any packet passes the offline check in convertData. The watchdog only
        /// raises a disconnect notice after that.
        /// </summary>
        public bool hasConnected;
        /// <summary>
        /// Divides SystemWatchDog ticks so that heartbeat work runs on every third tick.
        /// </summary>
        private int mCounter;
        private bool isSystemPowerOFF;
        /// <summary>
        /// Page shown last by showPage. It decides whether a PCMD_AckLoopTrigger message may turn
        /// the heartbeat back on, which only happens on page 0.
        /// </summary>
        public int currentPageindex;
        private int a8Index;
        /// <summary>
        /// Counts packets received since the last disconnect notice or since DeleteAll_Click. It
        /// must pass MinConnConfirmFlag before a new notice can be raised.
        /// </summary>
        private int Connetedflag;

        /// <summary>
        /// Time the last packet was accepted. convertData refreshes it, and the watchdog pushes it
        /// forward while a load or save is running.
        /// </summary>
        private DateTime timeStore = System.DateTime.Now;
        /// <summary>
        /// mOpen_Click and mSaveAs_Click refuse to start within 30 seconds of loadingFinishTime,
        /// which saveAllFinished and stopTimer_Tick stamp.
        /// </summary>
        private int DefaultLoadDuring = 30;
        private DateTime loadingFinishTime = System.DateTime.Now;

        #region 构造函数 - 初始化相关操作

        /// <summary>
        /// The order matters. initalPrimally runs CMatrixData.shareData before InitializeComponent
        /// builds the XAML. The timers and the window-message receiver are wired next. Both
        /// watchdogs are created stopped: Window_Loaded starts SystemWatchDog, and AddDevice_Click
        /// starts TryConnectWatchDog.
        /// </summary>
        public MainWindow()
        {
            isSerialMode = true;

            initalPrimally();

            InitializeComponent();

            initTimer();

            initMwdParameter();
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);

            // Publishes this window through CMatrixData so that code outside this class can reach
            // it.
            CMatrixData.mainWindow = this;

            // Seeds the view model with the text box's initial text, then binds the box to Code,
            // so later changes to generateCodeViewModel.Code appear in ShowCodeTb.
            CMatrixData.matrixData.generateCodeViewModel.Code = ShowCodeTb.Text;
            ShowCodeTb.DataContext = CMatrixData.matrixData.generateCodeViewModel;
            ShowCodeTb.SetBinding(TextBox.TextProperty, "Code");

            // TryConnectWatchDog_Tick notifies this same ID and command, so each retry tick ends
            // in checkConnectProcess.
            localAVS.ViewModels.VMSGModule.Messenger.Register((int)ViewModelID.cmdModule, (int)UIHeader.CmdModuleMsg, LConst.PCMD_ONConnectCheck, checkConnectProcess);

            // The window starts in online mode; switchOnline_offLineMode(1) is what sets offline
            // mode.
            CMatrixData.OXLoadSaveOffLine = false;

            if (SystemWatchDog == null)
            {
                SystemWatchDog = new DispatcherTimer();
            }
            // Heartbeat tick every 3 seconds. Because of mCounter, probes and online checks
            // actually run about every 9 seconds.
            SystemWatchDog.Interval = new TimeSpan(0, 0, 3);
            SystemWatchDog.Tick += SystemWatchDog_Tick;
            SystemWatchDog.Stop();

            if (TryConnectWatchDog == null)
            {
                TryConnectWatchDog = new DispatcherTimer();
            }
            // Retries the TCP connection every 3 seconds after a device with machine ID 6 has been
            // added by hand. onCommuteConnected stops it, and so does the fifth tick without a
            // link.
            TryConnectWatchDog.Interval = new TimeSpan(0, 0, 3);
            TryConnectWatchDog.Tick += TryConnectWatchDog_Tick;
            TryConnectWatchDog.Stop();
        }

        /// <summary> 看门狗狗 - 查找通信口</summary>
        private void TryConnectWatchDog_Tick(object sender, EventArgs e)
        {
            // Worked example: the ticks come at 3, 6, 9, 12 and 15 seconds. At the fifth tick with
            // no link, the timer stops and the counter resets. Every other tick notifies
            // PCMD_ONConnectCheck, which runs checkConnectProcess and so setConnectStatus(true).
            xConnectCounter++;
            if (xConnectCounter == 5 && !NetCilent.netCilent.isNetConnected)
            {
                TryConnectWatchDog.Stop();
                xConnectCounter = 0;
            }
            else
            {
                byte[] byAryMsg = { 0x05 };
                localAVS.ViewModels.VMSGModule.Messenger.Notify((int)ViewModelID.cmdModule, (int)UIHeader.CmdModuleMsg, LConst.PCMD_ONConnectCheck, byAryMsg);
            }
            System.Threading.Thread.Sleep(100);
        }
        /// <summary>
        /// Marks every listed device as local and sets its comm LED to normal. It is used in
        /// offline mode and when the link is lost, and it posts to the page dispatcher, so any
        /// thread may call it.
        /// </summary>
        public void closeAllItems()
        {
            if(searchDevPage == null)
            {
                return;
            }
            searchDevPage.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                foreach(var item in searchDevPage.m_devInfoList)
                {
                    item.IsLocalDevice = true;
                    item.Status.CommStatus = Lib.Controls.LED_Status.LED_Normal;
                }
            }));
        }

        /// <summary> 看门狗狗工作 </summary>
        private void SystemWatchDog_Tick(object sender, EventArgs e)
        {
            // In offline mode no heartbeat runs at all; the list is simply kept in its local,
            // neutral state.
            if(CMatrixData.OXLoadSaveOffLine)
            {
                closeAllItems();
                return;
            }
            System.Threading.Thread.Sleep(300);
            // coverSeconds is the silence since convertData last accepted a packet.
            DateTime timeCurrent = DateTime.Now;
            TimeSpan ss = timeCurrent - timeStore;
            double coverSeconds = ss.TotalSeconds;
            

            // Worked example: packets have raised Connetedflag to 10, and then 21 seconds pass
            // with none. hasConnected is true, 21 > 20 and 10 > 3, so PCMD_NoteTCPMainDevPrompt is
            // posted and runDisconNote shows the dialog. Connetedflag goes back to 0, so another
            // notice needs more than 3 new packets first.
            if (hasConnected && coverSeconds > MaxTotalSeconds && Connetedflag > MinConnConfirmFlag)
            {
                // 两次都失去联系
                Connetedflag = 0;
                // During a load or save the silence clock is reset instead of raising a notice,
                // which postpones any notice by a full 20 seconds.
                if(CMatrixData.isLoadingSaving)
                {
                    timeStore = System.DateTime.Now;
                }
                else
                {
                    CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_NoteTCPMainDevPrompt, 0);
                }
               
            }
            // Heartbeat work runs on every third 3-second tick, that is about every 9 seconds plus
            // the sleeps.
            mCounter++;
            if (mCounter >= 3)
            {
                mCounter = 0;
                // Sending probes: a load or save aborts the whole tick. While the config window is
                // processing, the ack counters are zeroed so that devices busy with the preset are
                // not judged offline. Otherwise probes go out once checkBegin is set.
                if (scanSendAckTimer)
                {
                    if(CMatrixData.isLoadingSaving)
                    {
                        return;
                    }
                    if (CMatrixData.ConfigWindProcing)
                    {
                        resetAllDev_AckTimes();
                    }
                    else
                    {
                        if (checkBegin)
                        {
                            sendCMD_Ackto_checkAll();
                        }
                    }
                }

                // Online judgement runs only outside load/save and config processing. ackJudge on
                // each row decides whether that row goes offline.
                if (ackCheckLoopTimer)
                {
                    if (CMatrixData.isLoadingSaving)
                    {
                        return;
                    }
                    if (!CMatrixData.ConfigWindProcing)
                    {
                        if (checkBegin)
                        {
                            judgeOnlineOrOff();
                        }
                    }
                }
            }
        }

        /// <summary> 设置Led_Gree 状态 </summary>
        public void setCommLed_Tx(bool stats)
        {
            // Holds the lock on the LED control while switchLed runs. Transmit blinks for 3500 ms.
            lock (Led1)
            {
                switchLed(stats, 3500, Led1);  
            }
        }

        /// <summary> 设置Led_Src 状态>  </summary>
        public void setCommLed_Rx(bool stats)
        {
            // Receive blinks for 3200 ms on the second LED, called by convertData for every
            // accepted packet.
            lock (Led2)
            {
                switchLed(stats, 3200, Led2);
            }
        }

        #region 指示灯处理

        /// <summary>
        /// Sets the LED on its own dispatcher, so any thread may call it. With stats true the LED
        /// turns yellow and a background task sets it back to normal stime ms later; each call
        /// schedules its own reset. Worked example: calls at 0 s and 2 s with 3500 ms give normal
        /// at 3.5 s and again at 5.5 s. A null LED is ignored.
        /// </summary>
        public void switchLed(bool stats, int stime, CLed led)
        {
            // 此处用来闪烁LED灯

            if (led == null)
            {
                return;
            }

            led.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                led.LedStatus = (stats == true) ? LED_Status.LED_Yellow : LED_Status.LED_Normal;//设置灯状态
            }));

            if (stats)
            {
                Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(stime);
                }).ContinueWith((_) =>
                {
                    led.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        led.LedStatus = LED_Status.LED_Normal;
                    }));
                });
            }
        }

        /// <summary> 更新Led_?灯指示灯的状态时的信息   </summary>
        private void updateLedTx()
        {
            // Blinks the transmit LED; stats true starts the timed reset.
            setCommLed_Tx(true);
        }

        #endregion 指示灯处理结束

        /// <summary>
        /// Expects a one-byte payload from a PCMD_NotifACKStatus message: 1 enables the heartbeat
        /// gate and any other value disables it. A payload of any other length is ignored.
        /// </summary>
        private void ackNotifyProcess(byte[] obj)
        {
            if (obj != null && obj.Length == 1)
            {
                checkBegin = obj[0] == 1;
            }
        }

        public void beginCheck()
        {
            checkBegin = true;
        }

        /// <summary>
        /// Runs on each TryConnectWatchDog notification. In TCP mode without a link it tries
        /// setConnectStatus(true), and in every case it turns the online judgement back on.
        /// </summary>
        private void checkConnectProcess(byte[] obj)
        {
            if (CMatrixData.IsTcpMode && !NetCilent.netCilent.isNetConnected)
            {
                setConnectStatus(true);
            }
            pauseLedSwitch(false);
        }

        public bool isSerialMode { get; set; }

        /// <summary>
        /// 扫描到设备的数量
        /// </summary>
        public int ScanedDevNumber { get; set; }
        #endregion

        #region 查找设备

        /// <summary> 清空所有在线列表 </summary>
        public void clearAllDevices()
        {
            // Empties the model's online and scanned lists and the page's rows, then scans again.
            // In TCP mode with no config window processing, it starts the page's scan when there
            // is no link, or sends a scan over the open link. UDP mode always scans through the
            // page.
            CMatrixData.matrixData.OnlineDevInfos.Clear();
            searchDevPage.m_devInfoList.Clear();
            CMatrixData.matrixData.allScanDevList.Clear();
            CMatrixData.matrixData.ClearAllDeviceInfo();

            if (CMatrixData.IsTcpMode)
            {
                if (!CMatrixData.ConfigWindProcing)
                {
                    if (!NetCilent.netCilent.isConnected())
                    {
                        searchDevPage.startScan();
                    }
                    else
                    {
                        sendCMD_ScanAllDevice();
                    }
                }
            }
            else
            {
                searchDevPage.ScanWithUdpClient();
            }
        }

        /// <summary> 去除无法检索设备心跳监视 </summary>
        public void clearTimer()
        {
            // Turns off both heartbeat gates but leaves checkBegin as it is.
            scanSendAckTimer = false;
            ackCheckLoopTimer = false;
        }

        /// <summary>
        /// Rebuilds allScanDevList from the visible rows. Each load and save calls it first, so the
        /// config window works on the current list.
        /// </summary>
        public void CopyDeviceList()
        {
            CMatrixData.matrixData.allScanDevList.Clear();
            foreach (NDevInfo item in searchDevPage.m_devInfoList)
            {
                CMatrixData.matrixData.addScanDev(item);
            }
        }

        #endregion

        public void devicePresetPageStatus()
        {

        }

        /// <summary>  选取上部切替按键 </summary>
        public void fswitchTopBarButton(int index)
        {
            // Selects the btnTop_0 or btnTop_1 switcher whose number equals index. Any other
            // index, such as 2, deselects both.
            string name = "";
            CSwitcher cSwitcher = null;
            for (int i = 0; i < 2; i++)
            {
                name = string.Format("btnTop_{0}", i);

                cSwitcher = this.FindName(name) as CSwitcher;
                if (cSwitcher != null && i == index) cSwitcher.IsSelected = true;
                else cSwitcher.IsSelected = false;
            }
        }

        /// <summary> 初始化套接字 - don't care TCP or UDP  </summary>
        public void initialSocket()
        {
            // TCP mode routes received bytes, connects and disconnects to this window; UDP mode
            // routes datagrams to UdpByteReceive. Each call adds another handler, so calling it
            // twice would deliver every byte twice.
            if (CMatrixData.IsTcpMode)
            {
                NetCilent.netCilent.ReceiveByteEvent += onCommuteReceiveByte;
                NetCilent.netCilent.onConnectedEvent += onCommuteConnected;
                NetCilent.netCilent.onDisconnectEvent += onCommuteDisconnected;
            }
            else
            {
                NetUdpClient.netUdpClient.DataReceiveEvent += UdpByteReceive;
                NetUdpClient.netUdpClient.SetLocalIP(CDefine.LocalAddress);
            }
        }
		
        #region 计时器相关事件处理

        /// <summary> 初始化计时器 </summary>
        public void initTimer()
        {
            // Both are one-shot timers that are started elsewhere and stop themselves on the first
            // tick. The 40-second load/save interval is only a default that mOpen_Click and
            // mSaveAs_Click replace.
            if (watchLoadSaveTimer == null)
            {
                watchLoadSaveTimer = new DispatcherTimer();
            }
            watchLoadSaveTimer.Interval = new TimeSpan(0, 0, 40);
            watchLoadSaveTimer.Tick += watchDog_Tick;
            watchLoadSaveTimer.Stop();

            if (RecallStopTimer == null)
            {
                RecallStopTimer = new DispatcherTimer();
            }
            RecallStopTimer.Interval = new TimeSpan(0, 0, 10);
            RecallStopTimer.Tick += stopTimer_Tick;
            RecallStopTimer.Stop();
        }

        /// <summary>
        /// If the config window is still processing when the load/save guard runs out, the preset
        /// config window is sent PCMD_FinalCheck. The timer then stops in either case.
        /// </summary>
        private void watchDog_Tick(object sender, EventArgs e)
        {
            System.Threading.Thread.Sleep(1);
            if (CMatrixData.ConfigWindProcing)
            {
                CMDSender.sendMSG_WithoutData_toPresetConfigWin(LConst.PCMD_FinalCheck, 0);
            }
            watchLoadSaveTimer.Stop();
        }
        /// <summary> 暂定或者持续联系LED </summary>
        public void pauseLedSwitch(bool strs = true)
        {
            // Only the online-judgement gate is switched: true pauses it, for example while a
            // modal window or a load runs, and false resumes it. Probes are not touched.
            if (strs == true)
            {
                ackCheckLoopTimer = false;
            }
            else
            {
                ackCheckLoopTimer = true;
            }
        }

        #endregion 计时器相关事件处理

        #region 接受数据
        /// <summary> 看到设备回调 </summary>
        public void iRead_ScanDevPack(string ip, List<byte> Pack)
        {
            // Parses a scan reply into a DeviceProvision. There are two layouts. When bytes 5–6
            // read 0xFFFF and the packet is not 15 bytes long, the IDs are at 11–14, the name at
            // 15–30 and the firmware at 31–32. Otherwise the IDs are at 5–8, the name at 12–27 and
            // the firmware at 28–29. A 15-byte packet is dropped in both cases.
            if (isSystemPowerOFF)
            {              
                return;
            }
            devScanNum++;
            CommLibrary.IPProces.printAryByte(ip, Pack.ToArray());
            DeviceProvision devpro = new DeviceProvision();
            // Operands are read left to right, so each pair of index++ reads the high byte first.
            // For example, bytes 00 06 give machine ID 6.
            if (Pack[5] * 256 + Pack[6] == 0xFFFF && Pack.Count!=15)
            {
                //Find the A8 device or the ohter device
                int index = 11;
                devpro.pMachineID = (UInt16)((Pack[index++] * 256) + Pack[index++]);
                devpro.pDeviceID = (UInt16)((Pack[index++] * 256) + Pack[index++]);
                string[] aryStr = ip.Split('.');
                // The sender address must be a dotted quad of byte values, otherwise Byte.Parse
                // throws and the packet is lost.
                byte[] ipCurrent = { Byte.Parse(aryStr[0]), Byte.Parse(aryStr[1]), Byte.Parse(aryStr[2]), Byte.Parse(aryStr[3]) };

                devpro.pIP = ipCurrent;
                for (int i = 0; i < 16; i++)
                {
                    devpro.pDeviceName[i] = Pack[index++];
                }
                System.Diagnostics.Debug.WriteLine("scaning appID: {0} deviceID: {1}", devpro.pMachineID, devpro.pDeviceID);

                //版本
                for (int i = 0; i < 2; i++)
                {
                    devpro.pFirmwareVer[i] = Pack[index++];
                }
            }
            else
            {
                if (Pack.Count == 15) return;
                //Find the A8 device
                int index = 5;
                devpro.pMachineID = (UInt16)((Pack[index++] * 256) + Pack[index++]);
                devpro.pDeviceID = (UInt16)((Pack[index++] * 256) + Pack[index++]);
                Debug.WriteLine("devpro.pDeviceID:" + devpro.pDeviceID);
                string[] aryStr = ip.Split('.');
                byte[] ipCurrent = { Byte.Parse(aryStr[0]), Byte.Parse(aryStr[1]), Byte.Parse(aryStr[2]), Byte.Parse(aryStr[3]) };

                devpro.pIP = ipCurrent;
                // The name starts at 12, not at 9 where the ID bytes end, so bytes 9–11 are
                // skipped.
                index = 12;
                for (int i = 0; i < 16; i++)
                {
                    devpro.pDeviceName[i] = Pack[index++];
                }
                System.Diagnostics.Debug.WriteLine("scaning appID: {0} deviceID: {1}", devpro.pMachineID, devpro.pDeviceID);

                //版本
                for (int i = 0; i < 2; i++)
                {
                    devpro.pFirmwareVer[i] = Pack[index++];
                }
            }

            // A device ID of 0 is not accepted as a device.
            if (devpro.pDeviceID == 0)
            {
                return;
            }
            string myStrDevNane = devpro.getStrDevName();
            // Machine ID 6 goes to the A8 list. When AddToA8DevList returns false and no main
            // target has been set yet (device or machine ID 0), this device becomes the target in
            // matrixDevProvision. All other machine IDs go to the other-device list.
            if (devpro.pMachineID == 6)
            {
                if (!CMatrixData.matrixData.AddToA8DevList(devpro.strDevName, devpro.pDeviceID, ip))
                {
                    if (CMatrixData.matrixData.matrixDevProvision.pDeviceID == 0 ||
                        CMatrixData.matrixData.matrixDevProvision.pMachineID == 0)
                    {
                        CMatrixData.matrixData.matrixDevProvision.pDeviceID = devpro.pDeviceID;
                        CMatrixData.matrixData.matrixDevProvision.pIP = devpro.pIP;
                    }
                }

                System.Diagnostics.Debug.WriteLine("scaned device name is {0}  appid {1}  deviceid {2}", devpro.strDevName, devpro.pMachineID, devpro.pDeviceID);
            }
            else
            {
                CMatrixData.matrixData.AddtoOtherDevList(devpro.strDevName, devpro.pMachineID, devpro.pDeviceID, ip);
            }
            // Non-main devices show a yellow fault LED. For machine ID 6, byte 39 equal to 1 shows
            // red and anything else normal; the packet must hold at least 40 bytes for this read.
            LED_Status ledFaultstatus = LED_Status.LED_Yellow;
            if (devpro.pMachineID == 6)
            {
                ledFaultstatus = Pack[39] == 1 ? LED_Status.LED_Red : LED_Status.LED_Normal;
            }

            // The row is built on the page's dispatcher because the list is bound to the UI.
            // Receiving a scan reply also resets that model's ack counter.
            searchDevPage.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                NDevInfo NDevinfo = new NDevInfo
                {
                    IpAddress = ip,
                    MachineID = devpro.pMachineID,
                    DeviceID = devpro.pDeviceID,
                    strDevName = myStrDevNane.Trim(),
                    pFirmwareVer = devpro.pFirmwareVer,
                    IsLocalDevice = false,
                    Status = new Controls.StatusControl
                    {
                        CommStatus = LED_Status.LED_Green,
                        FaultStatus = ledFaultstatus
                    }
                };

                switch (devpro.pMachineID)
                {
                    case 8:
                        ackStatus_RPM200 = 0;
                        break;
                    case 9:
                        ackStatus_RVC1000 = 0;
                        break;
                    case 10:
                        ackStatus_RVA200 = 0;
                        break;
                    case 11:
                        ackStatus_RIO200 = 0;
                        break;
                    case 33:
                        ackStatus_RVC100D = 0;
                        break;
                    default: break;

                }
                CMatrixData.matrixData.AddOnlineDevice(NDevinfo);
                searchDevPage.CheckDevice(NDevinfo);
            }));
        }

        /// <summary>   </summary>
        /// <param name="data">最小为16个字节  内容为 appid and devid and data[14] = index </param>
        public void LoadPresetData(byte[] data, int appID, int deviceID, bool IsLoaclDevice = false)
        {
            // Forwarded to the config window only during a recall and only while that window
            // exists; otherwise the packet is ignored here.
            if (isRecallAllRunning)
            {
                if (presetConfigWin != null)
                {
                    presetConfigWin.loadPresetData(data, appID, deviceID, IsLoaclDevice);
                }
            }
        }

        /// <summary>
        /// Only acts during a load. While ioCommons still holds entries, the config window is told
        /// on its own thread that this device finished. Once the list is empty, the load ends and
        /// PCMD_CloseResendTimer is notified with data 3. Exceptions are only logged.
        /// </summary>
        public void LoadsendFinishedData(int appID, int deviceID)
        {
            try
            {
                if (!isLoadAllRunning)
                {
                    return;
                }
                {
                    if (CMatrixData.matrixData.ioCommons.Count != 0 && presetConfigWin != null)
                    {
                        presetConfigWin.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            presetConfigWin.saveFinishedData(appID, deviceID);
                        }));
                    }
                    if (CMatrixData.matrixData.ioCommons.Count == 0)
                    {
                        isLoadAllRunning = false;
                        byte[] notedata = { 3 };
                        localAVS.ViewModels.VMSGModule.Messenger.Notify(1, 1, LConst.PCMD_CloseResendTimer, notedata);
                    }
                }
            }
            catch (Exception err)
            {
                System.Diagnostics.Debug.WriteLine(err.ToString());
            }
        }

        /// <summary> 方法用于刷新页面内容 当页面显示时 </summary>
        public void RefreshDevicePageList()
        {
            // Copies the rows for the config page, and the first row with machine ID 6 becomes the
            // connect target for setConnectStatus.
            int mainIpFound = 0;
            List<NDevInfo> listDev = new List<NDevInfo>();
            foreach (NDevInfo item in searchDevPage.m_devInfoList)
            {
                listDev.Add(item);
                if (item.MachineID == 6&&mainIpFound == 0)
                {
                    _connectIP = item.IpAddress;
                    mainIpFound = 1;
                }
            }            
            deviceConfigPage.refreshDevList(listDev);
            deviceConfigPage.refreshFrame(false);
        }

        /// <summary> 刷新设备列表 - 从在线页面 </summary>
        public void RefreshDevices_OnlinePage(bool isNeedScan = true)
        {
            // Clears only the model lists; the page's rows stay. With isNeedScan false this is
            // just a reset, which DeleteAll_Click uses.
            CMatrixData.matrixData.OnlineDevInfos.Clear();
            CMatrixData.matrixData.allScanDevList.Clear();
            CMatrixData.matrixData.ClearAllDeviceInfo();
            if (isNeedScan)
            {
                if (CMatrixData.IsTcpMode)
                {
                    if (!CMatrixData.ConfigWindProcing)
                    {
                        if (NetCilent.netCilent.isConnected())
                        {
                            sendCMD_ScanAllDevice();
                        }
                        else
                        {
                            searchDevPage.startScan();
                        }
                    }
                }
                else
                {
                    // UDP mode sends two more scan commands 200 ms apart on a background thread,
                    // in addition to the page's own scan.
                    searchDevPage.ScanWithUdpClient();
                    Task.Factory.StartNew(() =>
                    {
                        System.Threading.Thread.Sleep(200);
                        CMDSender.sendCMD_scanDevicesID(NetUdpClient.netUdpClient);
                        System.Threading.Thread.Sleep(200);
                        CMDSender.sendCMD_scanDevicesID(NetUdpClient.netUdpClient);
                    });
                }
            }
        }

        /// <summary> 发送搜寻指令　搜寻全部的设备（TCP/IP）    </summary>
        public void sendCMD_ScanAllDevice()
        {
            
            // Does nothing while the TCP link is down; RefreshDevices_OnlinePage and
            // clearAllDevices fall back to the page scan in that case.
            if (NetCilent.netCilent.isNetConnected)
            {
                CMDSender.sendCMD_scanDevicesID(NetCilent.netCilent);
            }
            System.Diagnostics.Debug.WriteLine("sendcmd scan all devices over.........");
        }

        /// <summary> 联系最上级主控是否存在且在线 (TCP模式下) </summary>
        public bool isExistMainDeviceAndOnline()
        {
            // True only in TCP mode with a live link and a main device present in the list.
            // AddDevice_Click requires this before accepting any other model.
            if (searchDevPage.isA8MachineExist && CMatrixData.IsTcpMode && NetCilent.netCilent.isNetConnected)
            {
                return true;
            }
            return false;
        }


        public void sendMSG_note_RVA200Page(int hcmd, int lcmd)
        {
            // Each of these posts a data-less message to one model's GUI class, with the function
            // code in hcmd and a sub-value in lcmd.
            CMDSender.sendMsgWithoutData(MatrixCMD.RVAGUIClass, MatrixCMD.RVAGUIClass, hcmd, lcmd, 0);
        }

        public void sendMSG_note_RVC1000Page(int hcmd, int lcmd)
        {
            CMDSender.sendMsgWithoutData(MatrixCMD.RVCUIClass, MatrixCMD.RVCUIClass, hcmd, lcmd, 0);
        }

        public void sendMSG_note_RVC100DPage(int hcmd, int lcmd)
        {
            CMDSender.sendMsgWithoutData(MatrixCMD.RVC100DUIClass, MatrixCMD.RVC100DUIClass, hcmd, lcmd, 0);
        }

        /// <summary> 与上级主控连接指示灯 </summary>
        public void setConnectStatus(bool status)
        {
            // Only status true does anything. The target must pass IPCheck and share a subnet with
            // CDefine.LocalAddress, otherwise a message box names it. A connect is only attempted
            // in online mode, with no current link, and when the client allows switching to this
            // address.
            System.Diagnostics.Debug.WriteLine("begin connect to with ip is : " + _connectIP);

            if (status)
            {
                if (UtilCover.IPCheck(_connectIP))
                {
                    try
                    {
                        string localAddress = CDefine.LocalAddress;

                        if (CommLibrary.IPProces.isInSameSubnet(_connectIP, localAddress))
                        {
                            if (!CMatrixData.OXLoadSaveOffLine)
                            {
                                if (!NetCilent.netCilent.isNetConnected)
                                {
                                    if (NetCilent.netCilent.isCouldSwitchToThisIP(_connectIP))
                                    {
                                        NetCilent.netCilent.connect(_connectIP);
                                    }
                                }
                            }
                            System.Diagnostics.Debug.WriteLine("begin connect with client now................................................");
                        }
                        else
                        {
                            string msg = string.Format(LocalizationXamlManager.GetString("MultipileIPName") + "{0}", _connectIP);
                            MessageBox.Show(msg);
                        }
                    }
                    catch (System.Exception err)
                    {
                        // Any exception empties the target, so the next attempt needs a new
                        // address from RefreshDevicePageList.
                        _connectIP = string.Empty;
                        Debug.WriteLine(err.ToString());
                    }
                }
            }
        }

        /// <summary> 隐藏界面和显示等待界面   </summary>
        public void SetIsBusy(bool isBusy)
        {

        }

        public void setRoutingPageFresh()
        {
            // Both refresh methods just re-arm the routing page's first-load behaviour.
            netDantePage.enableFirstLoaded();
        }

        public void setSearchPageFresh()
        {
            netDantePage.enableFirstLoaded();
        }
        #endregion 接受数据

        /// <summary>
        /// Flag 0 is re-derived from the view switch. Worked example: if infoMode is not selected,
        /// showPage(0) shows page 1 instead. Pages 1 and 2 stop the scan timer, and page 3 changes
        /// nothing but the top bar.
        /// </summary>
        public void showPage(int flag)
        {
            if (flag == 0)
            {
                flag = infoMode.IsSelected ? 0 : 1;
            }
            fswitchTopBarButton(flag);
            currentPageindex = flag;
            Page page = null;
            DeleteAll.Visibility = Visibility.Collapsed;
            switch (flag)
            {
                case 0:
                    DisplaySelect.Visibility = Visibility.Visible;
                    page = searchDevPage;
                    DeleteAll.Visibility = Visibility.Visible;
                    break;
                case 2:
                    DisplaySelect.Visibility = Visibility.Collapsed;
                    searchDevPage.stopScanTimer();
                    page = netDantePage;
                    break;

                case 1:
                    deviceConfigPage.DeviceFrame.Content = null;
                    DisplaySelect.Visibility = Visibility.Collapsed;

                    searchDevPage.stopScanTimer();
                    page = deviceConfigPage;
                    deviceConfigPage.doubleClickJump();
                    RefreshDevicePageList();
                    break;
                case 3:
                    break;
            }
            // Page 0 sends trigger value 1 and every other page sends 0, so the heartbeat only
            // runs while the device list is on screen, subject to WindowMsg_recevierWndProc's own
            // checks.
            CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_AckLoopTrigger, flag == 0 ? 1 : 0);
            if (page != null)
            {
                mainPageContext.Content = page;
                // Pumps the dispatcher so that the new page renders before the caller continues.
                MatrixSystemEditor.common.DispatcherHelper.DoEvents();
            }
        }

        /// <summary> 开始查找设备 </summary>
        public void startScanDevices()
        {
        }

        /// <summary> 断开连接弹出窗口提示 </summary>
        public void runDisconNote()
        {
            // Debug builds with AP_Debug set to 1 never show the notice.
            if (CDefine.AP_Debug == 1)
            {
                return;
            }
            // Runs synchronously on the UI thread. SystemWatchDog is stopped before the modal
            // dialog so that no further notices stack up, and nothing in this method restarts it.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (mNoteDisconWin == null)
                {
                    mNoteDisconWin = new DisconnnectWin();
                }

                closeAllItems();
                SystemWatchDog.Stop();
                this.mNoteDisconWin.ShowDialog();
            }));
        }
        #region 事件响应
        private void About_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow about = new AboutWindow();
            about.ShowDialog();
        }
        private void ackTimer_CheckTick(object sender, EventArgs e)
        {
            System.Threading.Thread.Sleep(10);
        }

        private void AddDevice_Click(object sender, RoutedEventArgs e)
        {
            // The clicked menu item's Tag holds the machine ID to add. The row is built after a
            // 100 ms delay on the dispatcher, with the main device's IP and firmware 1.0.
            FrameworkElement control = sender as FrameworkElement;
            InputHexDialog inputPDlg = new InputHexDialog();
            inputPDlg.Background = new SolidColorBrush(Color.FromRgb(51, 51, 51));
            var result = inputPDlg.ShowDialog();
            if (result == true)
            {
                string strMainIP = CMatrixData.mainDevIP;

                System.Diagnostics.Debug.WriteLine("main ip is " + strMainIP);

                Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(100);
                }).ContinueWith((_) =>
                      {
                          this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                          {
                              int appid = Convert.ToInt16(control.Tag);
                              NDevInfo NDevinfo = new NDevInfo
                              {
                                  DeviceID = inputPDlg.devID,
                                  IsLocalDevice = true,
                                  MachineID = appid,
                                  IpAddress = strMainIP,
                                  pFirmwareVer = new byte[] { 0x01, 0x00 },
                                  Status = new Controls.StatusControl()
                              };

                              //所有设备都需要验证是否存在A8主控
                              if (appid != 6)
                              {
                                  if (!isExistMainDeviceAndOnline())
                                  {
                                      MessageBox.Show("Please make sure the main device has been added and connected online!");
                                      return;
                                  }
                              }

                              bool isA8Added = false;

                              switch (appid)
                              {
                                  // A main device needs a valid ID and, in TCP mode, must be the
                                  // only one. Every other model is checked with its own ID rule,
                                  // and machine ID 7 or unknown IDs are added with no check and no
                                  // name.
                                  case 6:
                                      {
                                          if (!CheckA8ID(inputPDlg.devID))
                                          {
                                              return;
                                          }
                                          if (searchDevPage.isA8MachineExist && CMatrixData.IsTcpMode)
                                          {
                                              MessageBox.Show("Only one host is allowed to exist in TCP mode!");
                                              return;
                                          }
                                          NDevinfo.strDevName = LocalizationXamlManager.GetString("MatrixA8Name"); //"MATRIX-A8080";
                                          isA8Added = true;
                                      }
                                      break;
                                  case 8:
                                      {
                                          if (!CheckOtherDeviceID(inputPDlg.devID))
                                          {
                                              return;
                                          }
                                          NDevinfo.strDevName = LocalizationXamlManager.GetString("RPM200Name");//"MATRIX ZONE MIKE-RPM200";
                                      }
                                      break;
                                  case 10:
                                      {
                                          if (!CheckOtherDeviceID(inputPDlg.devID))
                                          {
                                              return;
                                          }
                                          NDevinfo.strDevName = LocalizationXamlManager.GetString("RVA200Name");//"MATRIX ANGLIED-RVA200";
                                      }
                                      break;
                                  case 11:
                                      {
                                          if (!CheckOtherDeviceID(inputPDlg.devID))
                                          {
                                              return;
                                          }
                                          NDevinfo.strDevName = LocalizationXamlManager.GetString("RIO200Name");// "MATRIX IOBOX-RIO200"; 
                                      }
                                      break;
                                  case 9:
                                      {
                                          if (!CheckRVCDeviceID(inputPDlg.devID))
                                          {
                                              return;
                                          }
                                          NDevinfo.strDevName = LocalizationXamlManager.GetString("RVC1000Name");// "MATRIX VOLTMAN-RVC1000";
                                      }
                                      break;
                                  case 33:
                                      {
                                          if (!CheckRVCDeviceID(inputPDlg.devID))
                                          {
                                              return;
                                          }
                                          NDevinfo.strDevName = LocalizationXamlManager.GetString("RVC100DName");
                                      }
                                      break;
                                  case 7:
                                      break;
                                  default:
                                      break;
                              }

                              // A second row with the same machine and device ID is rejected with
                              // a warning, and the retry timer is not started.
                              foreach (var item in searchDevPage.m_devInfoList)
                              {
                                  if (item.MachineID == NDevinfo.MachineID
                                      && item.DeviceID == NDevinfo.DeviceID)
                                  {
                                      isA8Added = false;
                                      MessageBox.Show(LocalizationXamlManager.GetString("SameDeviceName"), LocalizationXamlManager.GetString("WarningName"));
                                      return;
                                  }
                              }
                              // After the checks the row is added as a local device. Adding a main
                              // device also starts TryConnectWatchDog so that the link comes up
                              // without further action.
                              NDevinfo.IsLocalDevice = true;
                              searchDevPage.AddDevInfoTo_DbGridList(NDevinfo, false, true);
                              RefreshDevicePageList();
                              showPage(0);

                              if (isA8Added)
                              {
                                  TryConnectWatchDog.Start();
                              }
                          }));
                      });
            }
        }

        private void AddDeviceClick(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>显示在线设备列表 </summary>
        private void AddOnlineDevice_Click(object sender, RoutedEventArgs e)
        {
            // Opening the online-device window returns to online mode and pauses online judgement
            // while it is open.
            CMatrixData.OXLoadSaveOffLine = false;
            disableOfflineMenuitem();
            pauseLedSwitch(true);
            OnLineDeviceWindow onLinewin = new OnLineDeviceWindow()
            {
                Owner = this,
                MainWindow = this

            };
            onLinewin.ShowDialog();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the tab that is already selected does nothing. Otherwise the switcher's
            // iTag is the page index for showPage.
            CSwitcher btn = sender as CSwitcher;
            if (btn.IsSelected) return;
            int iTag = btn.iTag;
            System.Diagnostics.Debug.WriteLine("Click with tag is  {0}", iTag);

            showPage(iTag);
        }

        private void cbxDevList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cbxDevList_SelectionChanging(object sender, SelectionChangingEventArgs e)
        {
            // The combo box's Tag chooses the series: 2 sets the main target and 3 sets the RPM
            // target, then recalls its current state. Tags 0 and 1, or an unset list or selection,
            // change nothing.
            TComboBox cbxSender = sender as TComboBox;
            int iTag = Int16.Parse(cbxSender.Tag.ToString());
            List<NDevInfo> devinfoList = null;
            int SelectedIndex = cbxSender.SelectedIndex;
            if (iTag > 1)
            {
                switch (iTag)
                {
                    case 2:// A8080 系列
                        {
                            devinfoList = m_matrixSeriesDevList;
                            if (devinfoList != null && SelectedIndex >= 0)
                            {
                                CMatrixData.matrixData.matrixDevProvision.pMachineID = (ushort)devinfoList[SelectedIndex].MachineID;
                                CMatrixData.matrixData.matrixDevProvision.pDeviceID = (ushort)devinfoList[SelectedIndex].DeviceID;
                            }
                        }
                        break;
                    case 3:// RPM200系列
                        {
                            devinfoList = m_rpmSeriesDevList;
                            if (devinfoList != null && SelectedIndex >= 0)
                            {
                                CMatrixData.matrixData.rpmDevProvision.pMachineID = (ushort)devinfoList[SelectedIndex].MachineID;
                                CMatrixData.matrixData.rpmDevProvision.pDeviceID = (ushort)devinfoList[SelectedIndex].DeviceID;
                                CMatrixData.matrixData.sendCMD_recallRPMCurrence();
                            }
                        }
                        break;
                    default:                        
                        break;
                }

                if (devinfoList != null && SelectedIndex >= 0)
                {
                    System.Diagnostics.Debug.WriteLine("you choose the item index {0} app id {1}  device id {2} on tag {3}",
                                                                          SelectedIndex, devinfoList[SelectedIndex].MachineID, devinfoList[SelectedIndex].DeviceID, iTag);
                }

            }
        }
        /// <summary> 判断设置设备ID100EX是否合格 </summary>
        private bool Check100EXDeviceID(int deviceID)
        {
            // Worked example: 0x80F1 has low byte F1 and is at most 0x81F2, so it passes; 0x80F3
            // fails on the low byte.
            int nLow = deviceID & 0xFF;
            if ((nLow != 0xF1 && nLow != 0xF2) || deviceID > 0x81F2)
            {
                MessageBox.Show(LocalizationXamlManager.GetString("WarnIDName4"));
                return false;
            }

            return true;
        }

        /// <summary> 判断设置设备ID(是否合格) A8080    </summary>
        private bool CheckA8ID(int deviceID)
        {
            // The low byte must be 00 and the ID at most 0x8100. Worked example: 0x8000 passes,
            // 0x8001 fails and 0x8200 fails.
            int nLow = deviceID & 0xFF;
            if (nLow != 0x00 || deviceID > 0x8100)
            {
                MessageBox.Show(LocalizationXamlManager.GetString("WarnIDName1"));
                return false;
            }

            return true;
        }

        /// <summary> 判断设置设备ID(是否合格) RPM200 / RIO200/RVA200 </summary>
        private bool CheckOtherDeviceID(int deviceID)
        {
            // The low byte must be one of CDefine.OtherDeviceID and the whole ID at most 0x81E0.
            int nLow = deviceID & 0xFF;
            if (!CDefine.OtherDeviceID.Contains(nLow) || deviceID > 0x81E0)
            {
                MessageBox.Show(LocalizationXamlManager.GetString("WarnIDName2"));
                return false;
            }

            return true;
        }

        /// <summary> 判断设置设备ID(是否合格) RVC1000/RVC100D </summary>
        private bool CheckRVCDeviceID(int deviceID)
        {
            // nHigh keeps only bits 4–7 of the low byte, and that value must be in
            // CDefine.OtherDeviceID; the last hex digit must be 0–9. Worked example: 0x8023 gives
            // 0x20 and 3, which passes if 0x20 is listed, while 0x802A fails.
            int nHigh = deviceID & 0xF0;
            int nLow = deviceID & 0x0F;
            if (!CDefine.OtherDeviceID.Contains(nHigh) || nLow > 0x09 || deviceID > 0x81E9)
            {
                MessageBox.Show(LocalizationXamlManager.GetString("WarnIDName3"));
                return false;
            }

            return true;
        }

        #endregion

        // 原始接受数据方案

        private void loopAckMessage(byte[] Package)
        {
            // Receives the packets that convertData forwards as PCMD_ACKLoop and marks the sender
            // online on the device page. The IDs come from bytes 5–8, or from 11–14 when bytes 5–6
            // read 0xFFFF, and an app ID of 0 is ignored.
            if (Package.Length > 10)
            {
                int nWordAppID = Package[5] * 256 + Package[6];
                int nWordDevID = Package[7] * 256 + Package[8];
                if (nWordAppID == 0xFFFF)
                {
                    nWordAppID = Package[11] * 256 + Package[12];
                    nWordDevID = Package[13] * 256 + Package[14];
                }
                if (nWordAppID != 0)
                {
                    if (searchDevPage != null)
                    {
                        searchDevPage.setDeviceStatus(nWordAppID, nWordDevID, true);
                    }
                }
            }
        }
        #region 处理接受数据
        /// <summary>
        /// Handles one complete, checksummed packet. The header holds the app ID at bytes 5–6, the
        /// device ID at 7–8 and the function code at 9–10. Demo mode and offline mode drop packets
        /// before they count as traffic.
        /// </summary>
        private void convertData(string ip, List<byte> Package)
        {
            if (CDefine.IsDemo)
            {
                return;
            }
            if (!CMatrixData.OXLoadSaveOffLine)
            {
                // Every accepted packet counts toward Connetedflag, refreshes the silence clock
                // and blinks the receive LED.
                Connetedflag++;
                timeStore = System.DateTime.Now;
                setCommLed_Rx(true);
                hasConnected = false;
            }
            else
            {
                return;
            }

            // Packets shorter than 13 bytes still count as traffic and reset the communicate
            // status, but are not dispatched.
            hasConnected = true;
            CMatrixData.matrixData.resetCommunicateStatus();
            if (Package.Count < 13)
            {
                return;
            }
            int nWordAppID = Package[5] * 256 + Package[6];
            int nWordDevID = Package[7] * 256 + Package[8];
            int funcFlag = Package[9] * 256 + Package[10];
            // Function 163 is dropped before forwarding, so it never marks a device online.
            if(funcFlag == 163)//不进行处理
            {
                return;
            }
            // Every other packet goes back through the window-message path to loopAckMessage,
            // which marks its sender online.
            CMDSender.sendMSG_noteto_MainWindow(Package.ToArray(), LConst.PCMD_ACKLoop);

            // Function 3 is a scan reply and is parsed only for app ID 0xFFFF or 6. Other packets
            // are handled only when CMatrixData counts the app ID as matrix series.
            if (funcFlag == 3) //Mastersearch_Ack
            {
                if ((nWordAppID == 0xFFFF || nWordAppID == 6) && funcFlag == 3)//找设备A8
                {
                    iRead_ScanDevPack(ip, Package);
                }
            }
            else if (CMatrixData.isBelongMatrixSeries(nWordAppID))
            {
                if (searchDevPage != null)
                {
                    searchDevPage.ResetAckTImer_AckAppID_Devid(nWordAppID, nWordDevID);
                }
                switch (funcFlag)
                {
                    case 91:
                    case 163:// CommAck
                        break;
                    // Function 165 continues a segmented send. The sub-command at byte 11 selects
                    // the CMatrixData sender, and byte 12 plus one is passed as the segment
                    // number; for example, byte 12 = 0 passes 1.
                    case 165:
                        {
                            int nSubCmdType = Package[11];
                            switch (nSubCmdType)
                            {
                                case 153:
                                case 154:
                                    break;

                                case 93:
                                    CMatrixData.matrixData.cutLoadFromLocalToDevice(null, Package[12] + 1);
                                    break;

                                case 155:
                                    CMatrixData.matrixData.sendCut_CMD_Save_RVC100DSence(null, Package[12] + 1);
                                    break;

                                case 105:
                                    CMatrixData.matrixData.SendCutMemoryData(null, Package[12] + 1);
                                    break;
                                case MatrixCMD.F_RPM200_Name:
                                    CMatrixData.matrixData.CutMemoryDataI(null, Package[12] + 1);
                                    break;
                                case MatrixCMD.F_RPM200_ZoneSetting://RPM设置区域信息
                                case MatrixCMD.F_RPM200_ZoneSetting2://RPM载入和保存命令
                                    CMatrixData.matrixData.CutMemoryDataII(null, Package[12] + 1, nSubCmdType);
                                    break;
                                default: break;
                            }
                        }
                        break;
                    // Function 164 has a different layout: the sub-command is at byte 15 and the
                    // segment number at byte 17, passed unchanged.
                    case 164:
                        {
                            int nSubCmdType2 = Package[15];
                            switch (nSubCmdType2)
                            {
                                case 153:
                                case 154:
                                    break;

                                case 155:
                                    CMatrixData.matrixData.sendCut_CMD_Save_RVC100DSence(null, Package[17]);
                                    break;

                                case 93:
                                    CMatrixData.matrixData.cutLoadFromLocalToDevice(null, Package[17]);
                                    break;
                                case 105:
                                    CMatrixData.matrixData.SendCutMemoryData(null, Package[17]);
                                    break;
                                case MatrixCMD.F_RPM200_Name:
                                    CMatrixData.matrixData.CutMemoryDataI(null, Package[17]);
                                    break;
                                case MatrixCMD.F_RPM200_ZoneSetting://RPM设置区域信息
                                case MatrixCMD.F_RPM200_ZoneSetting2://RPM载入和保存命令
                                    CMatrixData.matrixData.CutMemoryDataII(null, Package[17], nSubCmdType2);
                                    break;
                                default: break;
                            }
                        }
                        break;
                    // A device-name reply also refreshes the routing page and triggers a new scan
                    // over whichever transport is active.
                    case 88:
                        CMatrixData.matrixData.m_A8Cover.iRead_DeviceName(Package);
                        setRoutingPageFresh();
                        sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        if(CMatrixData.IsTcpMode)
                        {
                            CMDSender.sendCMD_scanDevicesID(NetCilent.netCilent);
                        }
                        else
                        {
                            CMDSender.sendCMD_scanDevicesID(NetUdpClient.netUdpClient);
                        }
                        break;
                    case 77:
                        {
                            // Copies the 8 bytes at 11–18 into the mixer array, so the packet must
                            // hold at least 19 bytes.
                            int nIndex1 = 11;
                            Array.Copy(Package.ToArray(), nIndex1, CMatrixData.matrixData.m_A8Cover.m_AesMixerData, 0, 8);
                            sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        }
                        break;
                    case 141:
                        {
                            // Byte 11 is a 1-based channel index, byte 12 equal to 1 means
                            // connected, a 16-byte channel name sits at 13–28 and a 32-byte device
                            // name at 29–60.
                            int index = Package[11] - 1;
                            bool connected = Package[12] == 1;
                            byte[] curName = new byte[16];
                            Array.Copy(Package.ToArray(), 13, curName, 0, curName.Length);
                            string channelName = UtilCover.BytesToString(curName, 16, true);
                            curName = new byte[32];
                            Array.Copy(Package.ToArray(), 29, curName, 0, curName.Length);
                            string devName = UtilCover.BytesToString(curName, 32, true);
                            Debug.WriteLine(devName);
                            netDantePage.setSingleStatus(nWordDevID, devName, channelName, index, connected);
                        }
                        break;
                    case 148:
                        CMatrixData.matrixData.m_A8Cover.iRead_NetChName(Package);
                        sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        break;
                    case 0x28:
                        {
                            Debug.WriteLine("Routing Data type" + Package[11]);
                            string strDeviceName;
                            // Packets longer than 44 bytes carry a 32-byte name at 12–43; shorter
                            // ones carry a 16-byte name at 12–27.
                            if (Package.Count > 44)
                            {
                                byte[] curname = new byte[32];
                                Array.Copy(Package.ToArray(), 12, curname, 0, curname.Length);
                                strDeviceName = UtilCover.BytesToString(curname, 32, true);
                            }
                            else
                            {
                                byte[] curname = new byte[16];
                                Array.Copy(Package.ToArray(), 12, curname, 0, curname.Length);
                                strDeviceName = UtilCover.BytesToString(curname, 16, true);
                            }
                        }
                        break;
                    case 0x06:
                        handleDanteData(ip, Package);
                        break;
                    case 0x51:
                        CMatrixData.matrixData.m_A8Cover.iRead_sensitivity(Package);
                        sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        break;
                    case 86:
                        Debug.WriteLine("begin read input DC48V flag below");
                        CMatrixData.matrixData.m_A8Cover.iRead_DC48VFlag(Package);
                        sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        break;
                    case 99:
                        CMatrixData.matrixData.m_A8Cover.iRead_sigMeters(Package);
                        sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        break;
                    case 134:
                        CMatrixData.matrixData.m_A8Cover.iRead_AutoMixerSelect(Package);
                        sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        break;
                    case 87:
                        CMatrixData.matrixData.m_A8Cover.iRead_AutoMixerSetting(Package);
                        sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        break;
                    case 109:
                        //F109     
                        CMatrixData.matrixData.m_A8Cover.iRead_Relay(Package);
                        sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        break;
                    case 157:
                        CMatrixData.matrixData.m_A8Cover.iRead_Gpi(Package);
                        sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        break;
                    case 82:
                        {
                            // Function 82 is an ack whose acknowledged command is in bytes 11–12.
                            // For the main device, byte 13 equal to 1 lights its fault LED.
                            int nSubCmdType = Package[11] * 256 + Package[12];
                            if (nWordAppID == 6)
                            {
                                searchDevPage.setFaultStatus(ip, Package[13] == 1);
                            }
                            System.Diagnostics.Debug.WriteLine("接收 deng---------------------------------------------------- " + Package[13]);
                            switch (nSubCmdType)
                            {
                                case 83://channel EQFlat
                                case 84:
                                    sendMSG_note_MatrixAVIII(nSubCmdType, 0, nWordDevID);
                                    System.Diagnostics.Debug.WriteLine("channel eqflat..return as ack subcommnd.........");
                                    break;
                                case 92://input EQFlat
                                case 93:
                                case 95:
                                case 97:
                                case 135:
                                case 155:
                                    // An ack for one of these commands moves a running load on to
                                    // its next step. It is routed to the page for machine ID 33,
                                    // and otherwise to the DSP page with a routing-page re-arm.
                                    if (isLoadAllRunning)
                                    {
                                        LoadsendFinishedData(nWordAppID, nWordDevID);
                                    }
                                    if (nWordAppID == 33)
                                    {
                                        sendMSG_note_RVC100DPage(funcFlag, 0);
                                    }
                                    else
                                    {
                                        sendMSG_note_MatrixAVIII(nSubCmdType, 0, nWordDevID);
                                        netDantePage.enableFirstLoaded();
                                    }
                                    break;

                            }
                            System.Diagnostics.Debug.WriteLine("接收ACK...." + "appID " + nWordAppID);
                            // For app IDs 8 to 33, byte 13 is kept as m_RVAEsStatus. Each model's
                            // page is then notified and its ack counter reset.
                            if (nWordAppID >= 8 && nWordAppID <= 33)
                            {
                                CMatrixData.matrixData.m_RVAEsStatus = Package[13];
                            }
                            switch (nWordAppID)
                            {
                                case 8:
                                    sendMSG_note_RPM200Page(nSubCmdType, 0);
                                    ackStatus_RPM200 = 0;
                                    break;
                                case 11:
                                    ackStatus_RIO200 = 0;
                                    break;
                                case 9:
                                    System.Diagnostics.Debug.WriteLine("send ap rva200 now ...");
                                    sendMSG_note_RVC1000Page(nSubCmdType, 0);
                                    ackStatus_RVC1000 = 0;
                                    break;
                                case 33:
                                    System.Diagnostics.Debug.WriteLine("send ap rva200 now ...");
                                    sendMSG_note_RVC100DPage(nSubCmdType, 0);
                                    ackStatus_RVC100D = 0;
                                    break;
                                case 10:
                                    System.Diagnostics.Debug.WriteLine("send ap rva200 now ...");
                                    sendMSG_note_RVA200Page(nSubCmdType, 0);
                                    ackStatus_RVA200 = 0;
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    case 75:
                        {
                            // Byte 11 is the channel index that is passed on to the DSP page.
                            int chIndex = Package[11];
                            CMatrixData.matrixData.m_A8Cover.iRead_DuckerParameter(Package);
                            sendMSG_note_MatrixAVIII(funcFlag, chIndex, nWordDevID);
                            System.Diagnostics.Debug.WriteLine("ducker parameters receive over....");
                        }
                        break;
                    case 0x4C:
                        {
                            int chIndex = Package[11];
                            CMatrixData.matrixData.m_A8Cover.iRead_DuckerPriority(Package);
                            sendMSG_note_MatrixAVIII(funcFlag, chIndex, nWordDevID);
                            System.Diagnostics.Debug.WriteLine("ducker input mixer receive over....");
                        }
                        break;
                    case 100:
                        CMatrixData.matrixData.m_A8Cover.iRead_DuckerGainInsert(Package);
                        sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        System.Diagnostics.Debug.WriteLine("ducker input mixer gain receive over....");
                        break;
                    case 111:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_FBCStatus(Package);
                            byte pIndex = Package[11];
                            sendMSG_note_MatrixAVIII(funcFlag, pIndex, nWordDevID);
                        }
                        break;
                    case 110:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_FBCSetting(Package);
                            sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        }
                        break;
                    case 112:
                        // Byte 11 goes to FBC parameter 2 and bytes 12–13 to the two clear flags.
                        CMatrixData.matrixData.m_A8Cover.m_FbcParam[2] = Package[11];
                        CMatrixData.matrixData.m_A8Cover.m_FBCClearFlag[0] = Package[12];
                        CMatrixData.matrixData.m_A8Cover.m_FBCClearFlag[1] = Package[13];
                        sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        break;
                    case 97:
                        // A recall receives the packet as data, and a load treats it as the step
                        // being done.
                        if (isRecallAllRunning)
                        {
                            LoadPresetData(Package.ToArray(), nWordAppID, nWordDevID);
                        }
                        else if (isLoadAllRunning)
                        {
                            LoadsendFinishedData(nWordAppID, nWordDevID);
                        }
                        switch (nWordAppID)
                        {
                            case 6:
                                Debug.WriteLine("begin read preset list....");
                                CMatrixData.matrixData.m_A8Cover.iRead_PresetList(Package);
                                sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                                break;
                            case 8:
                                // For app ID 8, byte 11 equal to 0x20 selects the zone-setting
                                // layout and any other value the second layout.
                                CMatrixData.matrixData.m_RPMCover.loadPacakgeII(Package.ToArray(), true, Package[11] == 0x20 ? MatrixCMD.F_RPM200_ZoneSetting : MatrixCMD.F_RPM200_ZoneSetting2, false);
                                sendMSG_note_RPM200Page(funcFlag, 0);
                                break;
                        }
                        break;
                    case MatrixCMD.F_RPM200_Name:
                        if (isRecallAllRunning)
                        {
                            LoadPresetData(Package.ToArray(), nWordAppID, nWordDevID);
                        }
                        CMatrixData.matrixData.m_RPMCover.loadPacakgeI(Package.ToArray(), true, true);
                        // While the RPM cover is saving, the name reply leads to sending part 0 of
                        // its data as the zone setting. That zone-setting reply sends part 1 as
                        // zone setting 2, and the zone-setting-2 reply ends the save.
                        if (CMatrixData.matrixData.m_RPMCover.isSaving)
                        {
                            CMatrixData.matrixData.CutMemoryDataII(CMDSender.sendCMD_RPM_II_Sence(CMatrixData.matrixData.m_RPMCover.getPacakgeIIOfData(0), CMatrixData.cilent, 
                                                            CMatrixData.matrixData.rpmDevProvision, true), 0, MatrixCMD.F_RPM200_ZoneSetting);
                        }
                        sendMSG_note_RPM200Page(funcFlag, 0);
                        break;
                    case MatrixCMD.F_RPM200_ZoneSetting:
                        if (isRecallAllRunning)
                        {
                            LoadPresetData(Package.ToArray(), nWordAppID, nWordDevID);
                        }
                        else if (isLoadAllRunning)
                        {
                            // During a load, the zone-setting reply only counts as done when
                            // m_maxZoneSetting is below 32; otherwise the load waits for zone
                            // setting 2.
                            if (CMatrixData.matrixData.m_RPMCover.m_maxZoneSetting < 32)
                            {
                                LoadsendFinishedData(nWordAppID, nWordDevID);
                            }
                        }
                        CMatrixData.matrixData.m_RPMCover.loadPacakgeII(Package.ToArray(), true, funcFlag, true);
                        sendMSG_note_RPM200Page(funcFlag, 0);
                        if (CMatrixData.matrixData.m_RPMCover.isSaving)
                        {
                            CMatrixData.matrixData.CutMemoryDataII(CMDSender.sendCMD_RPM_II_Sence(CMatrixData.matrixData.m_RPMCover.getPacakgeIIOfData(1), CMatrixData.cilent,
                                                            CMatrixData.matrixData.rpmDevProvision, true), 0, MatrixCMD.F_RPM200_ZoneSetting2);
                        }
                        break;
                    case MatrixCMD.F_RPM200_ZoneSetting2:
                        if (isRecallAllRunning)
                        {
                            LoadPresetData(Package.ToArray(), nWordAppID, nWordDevID);
                        }
                        else if (isLoadAllRunning)
                        {
                            LoadsendFinishedData(nWordAppID, nWordDevID);
                        }
                        // When the data read back does not match and the cover was marked local,
                        // the new-preset marker is shown. The row and the cover are then marked as
                        // real devices.
                        if (!CMatrixData.matrixData.m_RPMCover.loadPacakgeII(Package.ToArray(), true, funcFlag, true) &&
                          CMatrixData.matrixData.m_RPMCover.IsLocalDevice)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                            {

                                this.newPresetName.Visibility = Visibility.Visible;

                                if (!CMatrixData.IsShowMessageWindow)
                                {
                                    CMatrixData.IsShowMessageWindow = true;
                                }
                            }));
                        }
                        NDevInfo rpmDevInfo = searchDevPage.GetDeviceByIDAndAppid(nWordDevID, nWordAppID);
                        if (rpmDevInfo != null)
                            rpmDevInfo.IsLocalDevice = false;

                        CMatrixData.matrixData.m_RPMCover.IsLocalDevice = false;
                        sendMSG_note_RPM200Page(funcFlag, 0);

                        if(funcFlag == MatrixCMD.F_RPM200_ZoneSetting2)
                        {
                            CMatrixData.matrixData.m_RPMCover.isSaving = false;
                        }
                        break;
                    case 122:
                    case 126:
                        {
                            Debug.WriteLine("begin process chanel phase....");
                            CMatrixData.matrixData.m_A8Cover.iRead_Phase(Package);
                            int cmd = Package[9] * 256 + Package[10];
                            // The command is read again from bytes 9–10, so it equals funcFlag;
                            // 126 addresses channel group 1 and 122 group 0.
                            int chIndex = (cmd == 126 ? 1 : 0);
                            sendMSG_note_MatrixAVIII(funcFlag, chIndex, nWordDevID);
                        }
                        break;
                    case 0x78:
                    case 0x7C:
                        {
                            Debug.WriteLine("begin process chanel fader gain....");                          
                            CMatrixData.matrixData.m_A8Cover.iRead_FaderGain(Package);
                            int cmd = Package[9] * 256 + Package[10];
                            // Here 0x7C (124) gives group 1 and 0x78 gives group 0.
                            int chIndex = (cmd == 124 ? 1 : 0);
                            sendMSG_note_MatrixAVIII(funcFlag, chIndex, nWordDevID);
                        }
                        break;
                    case 93:
                        //F93
                        if (nWordAppID == 6)
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_CurrentScene(Package.ToArray(), false, false);
                            System.Diagnostics.Debug.WriteLine("receive current sence over ........................");
                            sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        }
                        break;
                    case 0x9B:
                        CMatrixData.matrixData.m_RVC100DCover.loadPacakge(Package.ToArray(), true, false);
                        sendMSG_note_RVC100DPage(funcFlag, 0);
                        break;
                    case 106:
                        {
                            //Load Sense
                            int indAck = Package[11];  //  发送指令的序号是否(0~24) //表示数据包发送完毕了
                            sendMSG_note_MatrixAVIII(funcFlag, indAck, nWordDevID);
                            // Byte 11 is the sequence number from 0 to 24. Below 24 the next
                            // block, number plus one, is sent. At 24 the thread waits 2 seconds,
                            // resets the grains and reloads the preset list.
                            if (indAck < 24)
                            {
                                //根据序号发送命令
                                byte[] cmdNote = new byte[1];
                                localAVS.ViewModels.VMSGModule.Messenger.Notify(7, 7, LConst.PCMD_LoadExportMemory, cmdNote);
                                CMatrixData.matrixData.sendCMD_ImportLocalMemoryDataToDevice(indAck + 1);
                            }
                            else if (indAck == 24)  //如果完成所有的数据加载操作 则再次恢复当前A8
                            {
                                System.Threading.Thread.Sleep(2000);
                                CMatrixData.matrixData.m_loadGrain.resetGrains();
                                CMatrixData.matrixData.sendCMD_recallPresetList();
                            }
                        }
                        break;
                    case 102:
                        {
                            //导出内存
                            int indAck = Package[11]; //同样用于提示是否整个序列都已经发送完成
                            // Each export reply is stored, and the next block, number plus one, is
                            // requested.
                            CMatrixData.matrixData.pushMemoryData_toExport(Package);
                            CMatrixData.matrixData.sendCMD_exportMemoryDataToLocal(indAck + 1);
                            sendMSG_note_MatrixAVIII(funcFlag, indAck, nWordDevID);
                        }
                        break;
                    case 83:
                    case 84:
                        System.Diagnostics.Debug.WriteLine("over..receive channel eqflat...");
                        break;
                    case 0x45:
                    case 0x46:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_EQ(Package);
                            int cmd = Package[9] * 256 + Package[10];
                            // The channel index at byte 11 is 1-based, and function 70 (0x46) adds
                            // 12. Byte 12 minus one is remapped: values 2–9 become 0–7 and all
                            // others gain 8. Worked example: byte 12 = 3 gives 0, and byte 12 = 1
                            // gives 8.
                            int index = Package[11] - 1;
                            int CheckIndex = Package[12] - 1;
                            if (cmd == 70)
                            {
                                index += 12;
                            }
                            int indexCheck = (CheckIndex >= 2 && CheckIndex < 10) ? CheckIndex - 2 : CheckIndex + 8;

                            byte[] back = new byte[2];
                            // The casts are unchecked, so an index of -1 from byte 11 = 0 is sent
                            // as 255.
                            unchecked
                            {
                                back[0] = (byte)(indexCheck);
                                back[1] = (byte)(index);
                            }
                            sendMSG_note_MatrixAVIII(funcFlag, back, nWordDevID);
                            System.Diagnostics.Debug.WriteLine("over..receive inputEQ...");
                        }
                        break;
                    case 0x4E:
                        try
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_MatrixSingleChanel(Package);
                            System.Diagnostics.Debug.WriteLine("over..receive matrix.command..");
                            int mtrixIndex = Package[11] - 1;
                            sendMSG_note_MatrixAVIII(funcFlag, mtrixIndex, nWordDevID);
                        }
                        catch (System.Exception err)
                        {
                            System.Diagnostics.Debug.WriteLine(err.ToString());
                        }
                        break;
                    case 0x5a: //Chnames
                        {
                            // Byte 11 is 1-based and byte 12 selects the name bank. Worked
                            // example: byte 11 = 5 with bank 1 gives 16; byte 11 = 13 gives 32
                            // with bank 1 or 24 with bank 0.
                            CMatrixData.matrixData.m_A8Cover.iRead_renewChname(Package);
                            int chnameIndex = Package[11] - 1;
                            int firWord = Package[12];
                            Debug.WriteLine(chnameIndex);
                            if (chnameIndex < 12)
                            {
                                if (firWord == 1)
                                    chnameIndex += 12;
                            }
                            else
                            {
                                if (firWord == 1) chnameIndex += 20;
                                else chnameIndex += 12;
                            }
                            sendMSG_note_MatrixAVIII(funcFlag, chnameIndex, nWordDevID);
                        }
                        break;
                    case 12:
                        CMatrixData.matrixData.m_A8Cover.iRead_MatrixA8DeviceInfo(Package);
                        sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        break;
                    case 101:
                        CMatrixData.matrixData.m_A8Cover.iRead_Mute(Package);
                        sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        break;

                    case 0x47:
                    case 0x48:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_Compressor(Package);
                            int index = Package[11] - 1;
                            sendMSG_note_MatrixAVIII(funcFlag, index, nWordDevID);
                            System.Diagnostics.Debug.WriteLine("over..receive chanel compressor....{0}  chindex {1}", funcFlag, index);
                        }
                        break;
                    case 137:
                        CMatrixData.matrixData.m_A8Cover.iRead_LockPwd(Package);
                        sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                        break;
                    case 0x49:
                    case 0x4A:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_Delay(Package);
                            // The command is read again from the header, and 74 (0x4A) shifts the
                            // 1-based index at byte 11 by 12.
                            int index2 = 9; //总指令头部偏移量
                            int curCmd = (int)(Package[index2++] * 256 + Package[index2++]);

                            int index = (int)Package[index2++] - 1;
                            if (curCmd == 74)
                            {
                                index = index + 12;
                            }
                            System.Diagnostics.Debug.WriteLine("receive input/output delay now.....");
                            sendMSG_note_MatrixAVIII(funcFlag, index, nWordDevID);
                        }
                        break;

                    case 0x43://input expgate
                        {
                            System.Diagnostics.Debug.WriteLine("receive input expgate now....");
                            CMatrixData.matrixData.m_A8Cover.iRead_InputExpGate(Package);
                            int index = Package[11] - 1;
                            sendMSG_note_MatrixAVIII(funcFlag, index, nWordDevID);
                            System.Diagnostics.Debug.WriteLine("over..receive channel input expGate....");
                        }
                        break;

                    case 0x60:
                        {

                            System.Diagnostics.Debug.WriteLine("接收 F_RecallCurrentScene...." + "appID " + nWordAppID + "isRecallAllRunning " + isRecallAllRunning + " isLoadAllRunning " + isLoadAllRunning);
                            // Current-scene replies must be longer than 18 bytes; shorter ones
                            // leave the method entirely.
                            if(Package.Count <=18)
                            {
                                return;
                            }
                            if (isRecallAllRunning)
                            {
                                LoadPresetData(Package.ToArray(), nWordAppID, nWordDevID);
                            }
                            else if (isLoadAllRunning)
                            {
                                LoadsendFinishedData(nWordAppID, nWordDevID);
                            }
                            switch (nWordAppID)
                            {                                
                                case 7:
                                case 8:
                                    break;
                                case 6:
                                    try
                                    {
                                        // For the main device, a reply that does not match a local
                                        // preset shows the new-preset marker. This only happens
                                        // when the device was marked local and no config window is
                                        // showing. The row is then marked real and data received,
                                        // and the preset name is refreshed.
                                        if (!CMatrixData.matrixData.m_A8Cover.iRead_CurrentScene(Package.ToArray(), false, true))
                                        {
                                            if (CMatrixData.matrixData.m_A8Cover.IsLocalDevice)
                                            {
                                                if (presetConfigWin == null || !presetConfigWin.IsShow)
                                                {
                                                    CMatrixData.matrixData.m_A8Cover.IsLocalDevice = false;
                                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                                    {
                                                        this.newPresetName.Visibility = Visibility.Visible;

                                                        if (!CMatrixData.IsShowMessageWindow)
                                                        {
                                                            CMatrixData.IsShowMessageWindow = true;
                                                        }
                                                    }));
                                                }
                                            }
                                        }
                                        NDevInfo DevInfo = searchDevPage.GetDeviceByIDAndAppid(nWordDevID, nWordAppID);
                                        if (DevInfo != null)
                                            DevInfo.IsLocalDevice = false;

                                        CMatrixData.matrixData.m_A8Cover.IsLocalDevice = false;
                                        CMatrixData.matrixData.m_A8Cover.IsGetData = true;
                                        System.Diagnostics.Debug.WriteLine("receive current sence over ........................");
                                        updateStatusPreset();
                                    }
                                    catch (Exception err)
                                    {
                                        System.Diagnostics.Debug.WriteLine(err.ToString());
                                    }
                                    sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                                    break;
                                // Machine IDs 9, 10 and 33 follow the same rule as the main device
                                // with their own covers. Machine ID 10 also stops SendAction.
                                case 9:
                                    {
                                        //接受数据包-再次判断是否存在本地预设
                                        if (!CMatrixData.matrixData.m_RVCover.loadPacakge(Package.ToArray(), true, 1, true) &&
                                            CMatrixData.matrixData.m_RVCover.IsLocalDevice)
                                        {
                                            CMatrixData.matrixData.m_RVCover.IsLocalDevice = false;
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                            {
                                                this.newPresetName.Visibility = Visibility.Visible;

                                                if (!CMatrixData.IsShowMessageWindow)
                                                {
                                                    CMatrixData.IsShowMessageWindow = true;
                                                }
                                            }));
                                        }
                                        //用于查找是否接受到余下的空包
                                        NDevInfo DevInfo = searchDevPage.GetDeviceByIDAndAppid(nWordDevID, nWordAppID);
                                        if (DevInfo != null)
                                            DevInfo.IsLocalDevice = false;

                                        CMatrixData.matrixData.m_RVCover.IsLocalDevice = false;
                                        CMatrixData.matrixData.m_RVCover.IsGetData = true;
                                        sendMSG_note_RVC1000Page(funcFlag, 2);
                                    }
                                    break;
                                case 10:
                                    {
                                        //接受数据包-再次判断是否存在本地预设
                                        CMatrixData.matrixData.m_RVACover.loadPacakge(Package.ToArray(), true, 2, true);
                                        if (!CMatrixData.matrixData.m_RVACover.loadPacakge(Package.ToArray(), true, 2, true) &&
                                            CMatrixData.matrixData.m_RVACover.IsLocalDevice)
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                            {
                                                this.newPresetName.Visibility = Visibility.Visible;

                                                if (!CMatrixData.IsShowMessageWindow)
                                                {
                                                    CMatrixData.IsShowMessageWindow = true;
                                                }
                                            }));
                                        }
                                        //用于查找是否接受到余下的空包
                                        NDevInfo DevInfo = searchDevPage.GetDeviceByIDAndAppid(nWordDevID, nWordAppID);
                                        if (DevInfo != null)
                                            DevInfo.IsLocalDevice = false;

                                        CMatrixData.matrixData.m_RVACover.IsLocalDevice = false;
                                        CMatrixData.matrixData.m_RVACover.IsGetData = true;
                                        sendMSG_note_RVA200Page(funcFlag, 1);
                                        SendAction.Stop();
                                    }
                                    break;
                                case 33:
                                    {
                                         //接受数据包-再次判断是否存在本地预设
                                        CMatrixData.matrixData.m_RVC100DCover.loadPacakge(Package.ToArray(), true, true);
                                        if (!CMatrixData.matrixData.m_RVC100DCover.loadPacakge(Package.ToArray(), true, true) &&
                                            CMatrixData.matrixData.m_RVC100DCover.IsLocalDevice)
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                            {
                                                this.newPresetName.Visibility = Visibility.Visible;

                                                if (!CMatrixData.IsShowMessageWindow)
                                                {
                                                    CMatrixData.IsShowMessageWindow = true;
                                                }
                                            }));
                                        }
                                        //用于查找是否接受到余下的空包
                                        NDevInfo DevInfo = searchDevPage.GetDeviceByIDAndAppid(nWordDevID, nWordAppID);
                                        if (DevInfo != null)
                                            DevInfo.IsLocalDevice = false;

                                        CMatrixData.matrixData.m_RVC100DCover.IsLocalDevice = false;
                                        CMatrixData.matrixData.m_RVC100DCover.IsGetData = true;
                                        sendMSG_note_RVC100DPage(funcFlag, 0);
                                    }
                                    break;
                                default: break;
                            }
                        }
                        break;
                    case 0x59:
                        {
                            System.Diagnostics.Debug.WriteLine("appID  receive  {0}.............", nWordAppID);
                            // Device-info replies feed a running recall or load first, then the
                            // model's parser and page. App IDs 2 and 6 share the main-device
                            // parser.
                            if (isRecallAllRunning)
                            {
                                LoadPresetData(Package.ToArray(), nWordAppID, nWordDevID);
                            }
                            else if (isLoadAllRunning)
                            {
                                LoadsendFinishedData(nWordAppID, nWordDevID);
                            }
                            switch (nWordAppID)
                            {
                                case 7:
                                case 8:
                                    break;
                                case 2:
                                case 6:
                                    CMatrixData.matrixData.m_A8Cover.iRead_MatrixA8DeviceInfo(Package);
                                    System.Diagnostics.Debug.WriteLine("receive read device info ........................");
                                    sendMSG_note_MatrixAVIII(funcFlag, 0, nWordDevID);
                                    break;
                                case 10:
                                    CMatrixData.matrixData.iRead_RvA200_DeviceInfo(Package);
                                    sendMSG_note_RVA200(funcFlag, 0);
                                    break;
                                case 9:
                                    CMatrixData.matrixData.iRead_Rvc1000_DeviceInfo(Package);
                                    sendMSG_note_RVC1000Page(funcFlag, 0);
                                    break;
                                case 11:
                                    CMatrixData.matrixData.iRead_Rio100_DeviceInfo(Package);
                                    if (!CMatrixData.matrixData.iRead_Rio100_DeviceInfo(Package) &&
                                        CMatrixData.matrixData.m_Rio200Cover.IsLocalDevice)
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                        {
                                            this.newPresetName.Visibility = Visibility.Visible;

                                            if (!CMatrixData.IsShowMessageWindow)
                                            {
                                                CMatrixData.IsShowMessageWindow = true;
                                            }
                                        }));
                                    }
                                    //用于查找是否接受到余下的空包
                                    NDevInfo DevInfo = searchDevPage.GetDeviceByIDAndAppid(nWordDevID, nWordAppID);
                                    if (DevInfo != null)
                                        DevInfo.IsLocalDevice = false;

                                    CMatrixData.matrixData.m_Rio200Cover.IsLocalDevice = false;
                                    CMatrixData.matrixData.m_Rio200Cover.IsGetData = true;
                                    System.Diagnostics.Debug.WriteLine("receive read device info rva200.........cmd" + funcFlag);
                                    sendMSG_note_RIO200(funcFlag, 0);
                                    break;
                                case 33:
                                   CMatrixData.matrixData.m_RVC100DCover.loadPacakge(Package.ToArray(), true, false);
                                   
                                   sendMSG_note_RVC100DPage(funcFlag, 0);
                                    break;
                                default: break;
                            }
                        }
                        break;
                    default:
                        // Unknown function codes clear the receive buffer; recByte clears it as
                        // well after each frame.
                        m_recCmd.Clear();
                        break;
                }
            }
        }

        #endregion        
        private void deletePresetFile(string presetFileFloderName)
        {
            // Deletes every file in the preset folder and then the folder itself. The folder is
            // expected to hold only files, since the delete is not recursive.
            string fileFloder = AppDomain.CurrentDomain.BaseDirectory + "/presetData/" + presetFileFloderName;
            if (Directory.Exists(fileFloder))
            {
                var files = Directory.GetFileSystemEntries(fileFloder);
                foreach (var file in files)
                {
                    if (System.IO.File.Exists(file))
                    {
                        System.IO.File.Delete(file);
                    }
                }
                Directory.Delete(fileFloder);
            }
        }

        /// <summary> 跳入第一个界面 </summary>
        public void gotoDevListPage()
        {
            showPage(0);
        }

        private void DisplayChange(object sender, RoutedEventArgs e)
        {
            // Tag 0 selects the info view and page 0, and any other tag selects the preset view
            // and page 1.
            CSwitcher cSwitch = sender as CSwitcher;
            if (cSwitch.iTag == 0)
            {
                infoMode.IsSelected = true;
                presetMode.IsSelected = false;

                showPage(0);
            }
            else
            {
                infoMode.IsSelected = false;
                presetMode.IsSelected = true;

                showPage(1);
            }
        }

        private void GenerateCode_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem menu))
            {
                return;
            }

            // Toggles the code panel's visibility flag and swaps the menu style to match.
            if (CMatrixData.matrixData.generateCodeViewModel.IsShow)
            {
                menu.Style = (Style)FindResource("TopMenuSub");
                CMatrixData.matrixData.generateCodeViewModel.IsShow = false;
            }
            else
            {
                menu.Style = (Style)FindResource("Theme.TopMenuNoSub");
                CMatrixData.matrixData.generateCodeViewModel.IsShow = true;
            }

        }


        /// <summary> 通过IP地址查找Dev列表  用于添加到支持Dante设备列表中</summary>
        private NDevInfo getDeviceByIp(String ip)
        {
            // Returns the first row whose address equals ip, or null; an IP can therefore map to
            // only one row here.
            foreach (NDevInfo item in searchDevPage.m_devInfoList)
            {
                if (ip.Equals(item.IpAddress))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary> 计算在线A8080的数量 </summary>
        private int getOnlineA8Count()
        {
            // Counts rows with machine ID 6 that came from the network rather than being added by
            // hand.
            int nCount = 0;
            foreach (NDevInfo item in searchDevPage.m_devInfoList)
            {
                if (item.MachineID == 6 && !item.IsLocalDevice)
                {
                    nCount++;
                }
            }
            return nCount;
        }

        /// <summary>
        /// 获取数据包内容
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private List<byte> getWholeData(byte[] data, int PackageCount)
        {
            // Removes repeating gaps from a concatenated buffer. Within each 1293-byte block,
            // offsets 1289–1301 are skipped: by 13 bytes, or by 9 once the block number exceeds
            // PackageCount. Worked example: index 1289 is in block 0 and jumps to 1302.
            List<byte> listbyte = new List<byte>();
            CommLibrary.IPProces.printAryByte("recall ", data);
            int index = 0;
            while (index < data.Length)
            {
                int nPackIndex = index / 1293;
                if (index >= (nPackIndex * 1293 + 1289) &&
                    index <= (nPackIndex * 1293 + 1289 + 12))
                {
                    index += (nPackIndex > PackageCount) ? 9 : 13;// 由于存在IP6+version2+checksum1==9的问题 压根都不存在之后的数据 当前指针因该直接增加  
                    continue;
                }
                listbyte.Add(data[index++]);
            }
            CommLibrary.IPProces.printAryByte("recall Handled", listbyte.ToArray());
            return listbyte;
        }

        private void handleDanteData(string ip, List<byte> data)
        {
            // Only senders already in the device list are parsed. The packet holds a 32-byte name
            // at 11–42. Four tables start at byte 44: 8×16-byte local TX names, 8×16 local RX
            // names, 8×16 remote TX names and 8×32 remote device names, ending at byte 683.
            NDevInfo mNDevInfo = getDeviceByIp(ip);
            if (mNDevInfo != null)
            {
                //Serial name
                string strDevName = "";
                byte[] strByte = new byte[32];
                System.Array.Copy(data.ToArray(), 11, strByte, 0, strByte.Length);
                strDevName = UtilCover.BytesToString(strByte, 32, true);

                // The dictionary is locked while its entry for this address is replaced.
                lock (netDantePage.DanteDeviceList)
                {
                    netDantePage.DanteDeviceList[ip] = new DanteLib.DeviceInfo(strDevName, 8)
                    {
                        IP = ip,
                        DeviceID = mNDevInfo.DeviceID
                    };
                }
                //Matrix TX Names
                int temp = 44;

                strByte = new byte[16];
                CMatrixData.matrixData.LocalTxNames[mNDevInfo.DeviceID] = new string[8];
                for (int i = 0; i < 8; i++)
                {
                    System.Array.Copy(data.ToArray(), temp, strByte, 0, strByte.Length);
                    strDevName = UtilCover.BytesToString(strByte, 16, true);
                    CMatrixData.matrixData.LocalTxNames[mNDevInfo.DeviceID][i] = strDevName;
                    temp += 16;
                }

                //Matrix RX Names
                CMatrixData.matrixData.LocalRxNames[mNDevInfo.DeviceID] = new string[8];
                for (int i = 0; i < 8; i++)
                {
                    System.Array.Copy(data.ToArray(), temp, strByte, 0, strByte.Length);
                    strDevName = UtilCover.BytesToString(strByte, 16, true);
                    CMatrixData.matrixData.LocalRxNames[mNDevInfo.DeviceID][i] = strDevName;
                    temp += 16;
                }

                //Remote  TX Names
                CMatrixData.matrixData.RemoteTxNames[mNDevInfo.DeviceID] = new string[8];
                for (int i = 0; i < 8; i++)
                {
                    System.Array.Copy(data.ToArray(), temp, strByte, 0, strByte.Length);
                    strDevName = UtilCover.BytesToString(strByte, 16, true);
                    CMatrixData.matrixData.RemoteTxNames[mNDevInfo.DeviceID][i] = strDevName;
                    temp += 16;
                }

                //Remote  Device  Names
                CMatrixData.matrixData.RemoteDeviceName[mNDevInfo.DeviceID] = new string[8];
                strByte = new byte[32];
                for (int i = 0; i < 8; i++)
                {
                    System.Array.Copy(data.ToArray(), temp, strByte, 0, strByte.Length);
                    strDevName = UtilCover.BytesToString(strByte, 32, true);
                    CMatrixData.matrixData.RemoteDeviceName[mNDevInfo.DeviceID][i] = strDevName;
                    System.Diagnostics.Debug.WriteLine(strDevName);
                    temp += 32;
                }
                 // The routing page is refreshed once as many devices have reported as
                 // getOnlineA8Count finds online.
                 CMatrixData.matrixData.a8List.Add(mNDevInfo.DeviceID);
                
                if(CMatrixData.matrixData.a8List.Count ==getOnlineA8Count())
                {                   
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        netDantePage.refreshPage();
                    }));
                }
            }
        }

        /// <summary> 初始化原始数据 </summary>
        private void initalPrimally()
        {
            // Prepares the receive buffer and shared data before the XAML exists, and starts with
            // no target and no link.
            if (m_recCmd == null)
            {
                m_recCmd = new List<byte>();
            }
            m_recCmd.Clear();

            CMatrixData.shareData();

            _connectIP = string.Empty;
            isConnected = false;
        }

        /// <summary> 对界面元素进行初始化操作 </summary>
        private void initGUI()
        {
            // 第一个框体界面
            searchDevPage = SingleTon<SeachDevicePage>.GetInstance();
            searchDevPage.initialSocket_and_Data();
            searchDevPage._parentWin = this;

            // 第二个框体界面
            netDantePage = new NetworkAudioRouting();
            // 配置界面接受框体
            deviceConfigPage = new DeviceConfigPage();
            deviceConfigPage._parentWin = this;

            mainPageContext.Content = searchDevPage;
        }

        #region - 初始化MWD参数
        private void initMwdParameter()
        {
            // Hooks this window's window-message class to WindowMsg_recevierWndProc, which is how
            // CMDSender messages reach this window.
            if (main_MsgRecver == null)
            {
                main_MsgRecver = new MessageReceiver(MatrixCMD.CMainWindowGUIClass, null);
            }
            main_MsgRecver.WndProc += WindowMsg_recevierWndProc;
        }
        #endregion


        private void LanguageSwich_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag holds the culture name to switch to.
            LocalizationManager.UICulture = new System.Globalization.CultureInfo((sender as System.Windows.FrameworkElement).Tag as string);
        }

        private void LoadAllLocalFile(string url)
        {
            // The file is a serialized List of IOCommon, and each entry is added through the
            // duplicate check in LoadOneLocalFile.
            List<IOCommon> iOCommons = FileIOUtility.ReadFromBinaryFile<List<IOCommon>>(url);
            foreach (IOCommon iOCommon in iOCommons)
            {
                LoadOneLocalFile(iOCommon);
            }
        }

        private bool LoadAllLocalPresetFile(string url)
        {
            // The name is the last backslash-separated part of url. The settings are saved before
            // the file is read, so they are kept even when reading fails and false is returned.
            CMatrixData.matrixData.ioCommons.Clear();
            string PresetName = url.Split('\\')[url.Split('\\').Length - 1];
            Settings.Default["PresetName"] = PresetName;
            Settings.Default["PresetUrl"] = url;
            this.newPresetName.Visibility = Visibility.Hidden;
            Settings.Default.Save();
            try
            {
                LoadAllLocalFile(url);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void LoadLocalFile(string d)
        {
            // File names are expected to be "appId_devId", as savePresetIntoFile writes them;
            // int.Parse throws otherwise. App IDs 9 and 10 both read as IORVC1000, 11 and 34 as
            // the base type, and any other ID is skipped.
            string fileName = d.Split('\\')[d.Split('\\').Length - 1];
            int appId = int.Parse(fileName.Split('_')[0]);
            int devId = int.Parse(fileName.Split('_')[1]);
            switch (appId)
            {
                case 6:
                    CMatrixData.matrixData.ioCommons.Add(FileIOUtility.ReadFromBinaryFile<IOMatrixA8>(d));
                    break;
                case 8:
                    CMatrixData.matrixData.ioCommons.Add(FileIOUtility.ReadFromBinaryFile<IORPM200>(d));
                    break;
                case 9:
                    CMatrixData.matrixData.ioCommons.Add(FileIOUtility.ReadFromBinaryFile<IORVC1000>(d));
                    break;
                case 10:
                    CMatrixData.matrixData.ioCommons.Add(FileIOUtility.ReadFromBinaryFile<IORVC1000>(d));
                    break;
                case 33:
                    CMatrixData.matrixData.ioCommons.Add(FileIOUtility.ReadFromBinaryFile<IORVC100D>(d));
                    break;
                case 11:
                case 34:
                    CMatrixData.matrixData.ioCommons.Add(FileIOUtility.ReadFromBinaryFile<IOCommon>(d));
                    break;
            }
        }

        private void LoadOneLocalFile(IOCommon iOCommon)
        {
            int appId = iOCommon.AppID;
            int devId = iOCommon.DevID;
            // The first entry for an app and device pair wins, and later duplicates are dropped.
            // Each cast throws if the stored type does not match the app ID.
            foreach (IOCommon item in CMatrixData.matrixData.ioCommons)
            {
                if (appId == item.AppID && devId == item.DevID)
                {
                    return;
                }
            }
            switch (appId)
            {
                case 6:
                    CMatrixData.matrixData.ioCommons.Add((IOMatrixA8)iOCommon);
                    break;
                case 8:
                    CMatrixData.matrixData.ioCommons.Add((IORPM200)iOCommon);
                    break;
                case 9:
                    CMatrixData.matrixData.ioCommons.Add((IORVC1000)iOCommon);
                    break;
                case 10:
                    CMatrixData.matrixData.ioCommons.Add((IORVC1000)iOCommon);
                    break;
                case 33:
                    CMatrixData.matrixData.ioCommons.Add((IORVC100D)iOCommon);
                    break;
                case 11:
                case 34:
                    CMatrixData.matrixData.ioCommons.Add(iOCommon);
                    break;
            }
        }

        #region 与设备列表有关的操作

        private void loadPresetList()
        {
            // The Save menu is enabled only after a preset has been loaded or saved, and the
            // change flag resets.
            this.haveChanegPreset = false;
            this.mSave.IsEnabled = this.haveLoadPreset;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // TCP mode hides the communication settings.
            if(CMatrixData.IsTcpMode)
            {
                Comunication.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            // Closing ends the whole process unless the window is closing to return to mode
            // selection.
            if (!isModeSelect)
            {
                scanSendAckTimer = false;
                ackCheckLoopTimer = false;
                Environment.Exit(0);
                GC.Collect();
            }
        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // Answering Yes starts a recall-and-save and cancels the close; with no name or
            // "Default" it recalls under an empty name. Cancel keeps the window open unless mode
            // selection is under way. No lets the close go ahead.
            if (haveChanegPreset&&!CMatrixData.OXLoadSaveOffLine)
            {
                var result = MessageBox.Show(LocalizationXamlManager.GetString("WarnChangeSaveName"), LocalizationXamlManager.GetString("WarningName"), MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                {
                    if (string.IsNullOrEmpty(presetNametb.Text) || presetNametb.Text == "Default")
                    {
                        var infoWin = new InfoConfigWindow()
                        {
                            Title = LocalizationXamManager.GetString("SaveDevicePresetName")
                        };
                        recallAllDeviceData("");
                    }
                    else
                    {
                        loadPresetList();
                        recallAllDeviceData(haveLoadPresetName);
                    }
                    e.Cancel = true;
                }
                else if (result != MessageBoxResult.No)
                {
                    if (!isModeSelect)
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        private void mItemConfigId_Click(object sender, RoutedEventArgs e)
        {
            // The device-ID window runs in online mode with scanning and online judgement paused
            // while it is open.
            CMatrixData.OXLoadSaveOffLine = false;          
            disableOfflineMenuitem();
            searchDevPage.stopScanTimer();

            deviceIdConfigWindow = new DeviceIdConfigWindow();
            deviceIdConfigWindow._parentWindow = this;

            pauseLedSwitch(true);

            deviceIdConfigWindow.ShowDialog();
            deviceIdConfigWindow = null;
        }

        private void mItemExit_Click(object sender, RoutedEventArgs e)
        {
            System.Environment.Exit(-1);
        }

        /// <summary>
        /// UDP mode detaches the receive handler and leaves multicast, and TCP mode clears the
        /// device page. isModeSelect is set before Close so that the Closed handler does not end
        /// the process.
        /// </summary>
        private void modeSelect_Click(object sender, RoutedEventArgs e)
        {
            if (this.parentWindow != null)
            {
                this.parentWindow.backModeSelect = true;
                this.parentWindow.Show();
            }
            searchDevPage.stopScanTimer();
            if (!CMatrixData.IsTcpMode)
            {
                NetUdpClient.netUdpClient.DataReceiveEvent -= UdpByteReceive;
                NetUdpClient.netUdpClient.ExitMulticast();
            }
            else
            {
                searchDevPage.clear();
            }

            isModeSelect = true;
            if (this.DialogResult.HasValue) this.DialogResult = true;
            this.Close();
        }
        public void disableOfflineMenuitem()
        {
            loadOffLine.IsEnabled = false;
            saveOffLine.IsEnabled = false;
        }
        private void mOpen_Click(object sender, RoutedEventArgs e)
        {
            // Worked example: if a load finished 10 seconds ago, 10 < 30 and the click is refused.
            // Otherwise the heartbeat is stopped and isLoadingSaving is set before anything else.
            CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_AckLoopTrigger, 0);
            showPage(0);
            DateTime now = System.DateTime.Now;

            TimeSpan dateDiff = now - loadingFinishTime;
            double seconds = dateDiff.TotalSeconds;
            if (seconds < DefaultLoadDuring)//30 seconds
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    MessageBox.Show("Loading is not ready, please try later!");
                }));
                return;
            }

            CMatrixData.isLoadingSaving = true;
            setAckLoop(false);
            disableOfflineMenuitem();

            CMatrixData.OXLoadSaveOffLine = false;
            if (searchDevPage == null)
            {
                return;
            }
            int currentDevices = searchDevPage.m_devInfoList.Count;
            if (currentDevices < 1)
            {
                MessageBox.Show("No device in the device list!");
                CMatrixData.isLoadingSaving = false;
                setAckLoop();
                return;
            }

            // The guard allows 40 seconds per listed device; 3 devices give 120 seconds, which
            // TimeSpan accepts as seconds.
            int watchTime = currentDevices * 40;

            watchLoadSaveTimer.Stop();


            watchLoadSaveTimer.Interval = new TimeSpan(0, 0, watchTime);
            pauseLedSwitch(true);
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            openFileDialog.Filter = "M-8080DSystemPreset File|*.MSPF";
            openFileDialog.CheckFileExists = true;
            if (openFileDialog.ShowDialog() == true)
            {
                string url = openFileDialog.FileName;
                if (File.Exists(url))
                {
                    CMatrixData.load_OpenDataNotFullyFinished = false;
                    CMatrixData.matrixData.ioCommons.Clear();
                    string fileName = openFileDialog.SafeFileName;
                    // The preset name is the file name minus five characters, the length of
                    // ".MSPF"; "Hall.MSPF" gives "Hall".
                    int numCount = fileName.Length - 5;
                    string presetFileName = fileName.Substring(0, numCount);
                    Settings.Default["PresetUrl"] = url;
                    Settings.Default["PresetName"] = presetFileName;
                    Settings.Default.Save();
                    this.newPresetName.Visibility = Visibility.Hidden;
                    string presetName = presetFileName;

					watchLoadSaveTimer.Start();
                    try
                    {
                        // The flag must be set before the config window starts sending, so that
                        // the acks that come back are routed to LoadsendFinishedData.
                        // saveAllFinished ends the load.
                        isLoadAllRunning = true;
                        searchDevPage.stopScanTimer();

                        CopyDeviceList();
                        LoadAllLocalFile(url);
                        doBeforeLoading();

                        presetConfigWin = new PresetConfigWindow()
                        {
                            parentWin = this,
                            isExportToFileMode = false,
                            presetName = presetName
                        };
                        CMatrixData.ConfigWindProcing = true;
                        presetConfigWin.onSaveAllFinishedEvent += saveAllFinished;
                        presetConfigWin.Topmost = true;
                        presetConfigWin.Show();
                        haveLoadPresetName = presetName;
                        haveLoadPreset = true;
                    }
                    catch
                    {
                        // A failure restores isLoadingSaving and re-enables the heartbeat, in that
                        // order, for the same reason given below.
                        CMatrixData.isLoadingSaving = false;
                        CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_AckLoopTrigger, 1);
                        watchLoadSaveTimer.Stop();
                    }
                }
            }
            else
            {
                // The flag is cleared first: the message is handled at once, and turns the ack
                // loop back on only when no load is under way.
                CMatrixData.isLoadingSaving = false;
                CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_AckLoopTrigger, 1);
                watchLoadSaveTimer.Stop();
            }
        }
		
        /// <summary> 执行等待  如果 continuetask中使用线程等待  就会出现Invokerequire 为假的信息 </summary>
        /// <param name="times"> 需要等待的时间 使用 Task.Factory会起一个新的线程 </param>
        public void sDelayTime(int times, Action acDO)
        {
            // Waits on a pool thread, then runs the action on the UI thread; a null action does
            // nothing.
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(times);
            }
                                 ).ContinueWith((_) =>
                                 {
                                     this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                     {
                                         if (acDO != null)
                                             acDO();
                                     }));
                                 });
        }
        public void updateStatusPreset()
        {
            // Shows the main device's current scene name, posted to the UI thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                this.presetNametb.Text = CMatrixData.matrixData.m_A8Cover.nameCurrentSence();
            }));
        }

        private void mSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves without a dialog under the loaded preset's name; recallAllFinish writes to the
            // stored PresetUrl.
            CopyDeviceList();
            isSaveAs = false;
            recallAllDeviceData(haveLoadPresetName);
        }

        private void mSaveAs_Click(object sender, RoutedEventArgs e)
        {
            DateTime now = System.DateTime.Now;

            TimeSpan dateDiff = now - loadingFinishTime;
            double seconds = dateDiff.TotalSeconds;
            // The same 30-second guard as mOpen_Click. Here the guard allows 35 seconds per
            // device; 2 devices give 70 seconds.
            if (seconds < DefaultLoadDuring)//30 seconds
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    MessageBox.Show("Saving is not ready, please try later!");
                }));
                return;
            }
            CMatrixData.isLoadingSaving = true;
            setAckLoop(false);
            CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_AckLoopTrigger, 0);
            disableOfflineMenuitem();
            showPage(0);
            searchDevPage.stopScanTimer();

            CMatrixData.OXLoadSaveOffLine = false;
            if (searchDevPage == null)
            {
                return;
            }
            int currentDevices = searchDevPage.m_devInfoList.Count;
            if (currentDevices < 1)
            {
                MessageBox.Show("No device in the device list!");
                CMatrixData.isLoadingSaving = false;
                setAckLoop();
                return;
            }

            int watchTime = currentDevices * 35;

            watchLoadSaveTimer.Interval = new TimeSpan(0, 0, watchTime);
            watchLoadSaveTimer.Stop();
            CMatrixData.load_OpenDataNotFullyFinished = false;
            isSaveAs = true;
            watchLoadSaveTimer.Start();
            recallAllDeviceData("");
        }

        #region operater recall and save all device method


        /// <summary> 执行加载之前的准备 </summary>
        public void doBeforeLoading()
        {
            // The model's scan list becomes just the online rows, and the page's and config page's
            // temporary lists are emptied.
            CMatrixData.matrixData.allScanDevList.Clear();
            CMatrixData.matrixData.OnlineDevInfos.Clear();
            CMatrixData.matrixData.allScanDevList = Tools.GetOnlineList(searchDevPage.m_devInfoList);
            searchDevPage.clearTepmList();
            deviceConfigPage.clearList();
        }

        #endregion

        /// <summary> 当设备存在并处于选中状态时的设备 </summary>
        public bool isMainDevOnLine()
        {
            // False only when a selected row with machine ID 6 reports being offline by ack; an
            // empty list counts as online.
            bool isOnline = true;
            int count = SingleTon<SeachDevicePage>.GetInstance().m_devInfoList.Count;
            for (int i = 0; i < count; i++)
            {
                if (searchDevPage?.m_devInfoList[i].MachineID == 6 && searchDevPage.m_devInfoList[i].IsSelected
                    && searchDevPage.m_devInfoList[i].isAckOffLine())
                {
                    isOnline = false;
                    break;
                }
            }
            return isOnline;
        }


        public void stopWatchTimer()
        {
            if (watchLoadSaveTimer != null)
                watchLoadSaveTimer.Stop();
        }

        #region 心跳监视处理 

        /// <summary> 向A8080与RPM200等设备发送通信状态监视指令 </summary>
        public void sendCMD_Ackto_checkAll()
        {
            if(CMatrixData.OXLoadSaveOffLine)
            {
                return;
            }
            // With a TCP link, odd rounds send an ack probe to every row except machine ID 34 on
            // the UI thread, 500 ms apart, and step each row's ack count; even rounds send
            // nothing. Without a link, a scan goes out and each row is stepped.
            ackRoundCount++;

            if (NetCilent.netCilent.isNetConnected)
            {
                if (ackRoundCount % 2 == 0)
                {
                    return;
                }
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    int count = SingleTon<SeachDevicePage>.GetInstance().m_devInfoList.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if (searchDevPage?.m_devInfoList[i].MachineID != 34)
                        {
                            CMatrixData.matrixData?.sendAck_withNDevinfo(searchDevPage.m_devInfoList[i]);

                            searchDevPage?.m_devInfoList[i].doAckTimeStep();
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                }));
            }
            else
            {
                sendCMD_ScanAllDevice();
                int count = SingleTon<SeachDevicePage>.GetInstance().m_devInfoList.Count;
                for (int i = 0; i < count; i++)
                {
                    if (searchDevPage?.m_devInfoList[i].MachineID != 34)
                    {
                        searchDevPage?.m_devInfoList[i].doAckTimeStep();
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }

            if (ackRoundCount % 2 == 0)
            {
                sendCMD_ScanAllDevice();
                int count = SingleTon<SeachDevicePage>.GetInstance().m_devInfoList.Count;
                for (int i = 0; i < count; i++)
                {
                    if (searchDevPage?.m_devInfoList[i].MachineID != 34)
                    {
                        searchDevPage?.m_devInfoList[i].doAckTimeStep();
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            // The round counter wraps back to 0 at 9999999.
            if (ackRoundCount == 9999999)
            {
                ackRoundCount = 0;
            }
        }

        /// <summary> 重置心跳监视次数为0，如果存在则表面同意appid on devid is online </summary>
        /// <param name="appID"></param>
        /// <param name="devID"></param>
        public void resetAckTimes(int appID, int devID)
        {
            // Machine ID 34 is never tracked. The first row with matching IDs is reset, on the UI
            // thread.
            if (appID == 34)
            {
                return;
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                for (int i = 0; i < searchDevPage?.m_devInfoList.Count; i++)
                {
                    if (appID == searchDevPage?.m_devInfoList[i].MachineID && devID == searchDevPage?.m_devInfoList[i].DeviceID)
                    {
                        searchDevPage?.m_devInfoList[i].resetAckTimes();
                        break;
                    }
                }
            }));
        }

        /// <summary> 重置所有设备心跳监视次数为0 </summary>
        public void resetAllDev_AckTimes()
        {
            if(CMatrixData.OXLoadSaveOffLine)
            {
                return;
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                // Zeroes the ack count of every row except machine ID 34, so that none is judged
                // offline while the count is held at zero.
                for (int i = 0; i < searchDevPage?.m_devInfoList.Count; i++)
                {
                    if (searchDevPage?.m_devInfoList[i].MachineID != 34)
                    {
                        searchDevPage?.m_devInfoList[i].resetAckTimes();
                    }
                }
            }));
        }

        /// <summary> 检查并标记设备在线情况  如果长时间中断 则标记为OFFLINE</summary>
        public void judgeOnlineOrOff()
        {
            if(CMatrixData.OXLoadSaveOffLine)
            {
                return;
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                // ackJudge on each row except machine ID 34 decides whether that row is shown
                // offline.
                for (int i = 0; i < searchDevPage?.m_devInfoList.Count; i++)
                {
                    if (searchDevPage?.m_devInfoList[i].MachineID != 34)
                    {
                        searchDevPage.m_devInfoList[i].ackJudge();
                    }
                }
            }));
        }
        #endregion

        #region 处理网络连接

        /// <summary> 连接成功 </summary>
        private void onCommuteConnected(string conIP, EventArgs e)
        {
            // Reconnects during a recall or a load resume that flow instead of the normal setup.
            // Otherwise the retry timer stops, the first matrix-series device becomes the target,
            // and the DSP page is sent code 700.
            CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_AckLoopTrigger, 0);
            if(isRecallAllRunning)
            {
                if(presetConfigWin !=null)
                {
                    presetConfigWin.RecallMainDevices();
                }
                return;
            }

			if (isLoadAllRunning)
            {
                if(presetConfigWin !=null)
                {
                    presetConfigWin.Save_PcToDevice();
                }
                return;
            }

            System.Diagnostics.Debug.WriteLine("has connected to the ip " + conIP);
            TryConnectWatchDog.Stop();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                if (searchDevPage != null)
                {
                    searchDevPage.setColumnCellStatus();
                }

                List<NDevInfo> listaDev = null;
                m_matrixSeriesDevList = searchDevPage.iteral_getMachineMatrixSeries_strDeviceIDList();//A8080 - 100EX

                listaDev = m_matrixSeriesDevList;
                if (listaDev.Count > 0)
                {
                    CMatrixData.matrixData.matrixDevProvision.pMachineID = (ushort)listaDev[0].MachineID;
                    CMatrixData.matrixData.matrixDevProvision.pDeviceID = (ushort)listaDev[0].DeviceID;
                }

                isConnected = true;
                _connectIP = conIP;
                
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    sendMSG_note_MatrixAVIII(700, 0, CMatrixData.matrixData.matrixDevProvision.pDeviceID);
                }));
            }));
        }

        public void setAckLoop(bool isT=true)
        {
            // Sets all three heartbeat gates together; the default turns the heartbeat on.
            checkBegin = isT;
            scanSendAckTimer = isT;            
            ackCheckLoopTimer = isT;
        }
        /// <summary>  连接中断回调  </summary>
        private void onCommuteDisconnected(string conIP, EventArgs e)
        {
            // Clears the link flag at once and updates the page on its dispatcher, then asks for
            // the heartbeat to stop.
            isConnected = false;
            searchDevPage.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                if (searchDevPage != null)
                {
                    searchDevPage.updateDisconnect();
                }

                CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_AckLoopTrigger, 0);
            }));
            System.Diagnostics.Debug.WriteLine("client disconnnected ...........00000000000000000000000  ");
        }

        /// <summary>  读取 从网络中接受数据 </summary>
        private void onCommuteReceiveByte(string conIP, byte[] m_rData, int dlen, EventArgs e)
        {
            System.Threading.Thread.Sleep(1);
            // Only the first dlen bytes are used; each one goes through the same framer as the UDP
            // bytes.
            for (int i = 0; i < dlen; i++)
            {
                recByte(conIP, m_rData[i]);
            }
        }

        #endregion

        private void PresetsClick(object sender, RoutedEventArgs e)
        {
            // The preset name is the menu item's Name after its first underscore-separated part,
            // with the remaining underscores kept; "p_Hall_A" gives "Hall_A".
            MenuItem menu_1 = sender as MenuItem;
            string Presetname = "";
            string[] menuName = menu_1.Name.Split('_');
            for (int i = 1; i < menuName.Length; i++)
            {
                Presetname += menuName[i];
                if (i < menuName.Length - 1)
                {
                    Presetname += "_";
                }
            }
            // Tag "1" clears and rescans the devices, then loads the named preset; a failed read
            // ends the load at once. Tag "0" deletes the preset's folder.
            switch (menu_1.Tag)
            {
                case "1": // Load1

                    if (MessageBox.Show(LocalizationXamManager.GetString("SureLoadName") + Presetname + "?", LocalizationXamManager.GetString("WarningName"),
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        clearAllDevices();
                        showPage(0);
                        isLoadAllRunning = true;
                        searchDevPage.stopScanTimer();
                        CopyDeviceList();
                        if (!LoadAllLocalPresetFile(Presetname))
                        {
                            isLoadAllRunning = false;
                            break;
                        }
                        presetConfigWin = new PresetConfigWindow()
                        {
                            parentWin = this,
                            isExportToFileMode = false,
                            presetName = Presetname
                        };
                        presetConfigWin.onSaveAllFinishedEvent += saveAllFinished;
                        presetConfigWin.Show();
                        haveLoadPresetName = Presetname;
                        haveLoadPreset = true;
                    }
                    break;

                case "0": // Delete
                    if (MessageBox.Show(LocalizationXamManager.GetString("SureDeleteName") + Presetname + "?", LocalizationXamManager.GetString("WarningName"),
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        deletePresetFile(Presetname);
                    }
                    break;
            }
            loadPresetList();
        }

        private void recallAllDeviceData(string name)
        {
            // Starts a read-back of every device for a save. The config window runs in export
            // mode, and recallAllFinish receives the result.
            CopyDeviceList();
            showPage(0);
            isRecallAllRunning = true;
            presetConfigWin = new PresetConfigWindow()
            {
                Title = LocalizationXamManager.GetString("SaveDevicePresetName")
            };
            CMatrixData.ConfigWindProcing = true;
            searchDevPage.stopScanTimer();
            presetConfigWin.isExportToFileMode = true;
            presetConfigWin.presetName = name;
            presetConfigWin.parentWin = this;
            presetConfigWin.Topmost = true;
            presetConfigWin.OnRecallAllFinishedEvent += recallAllFinish;
            presetConfigWin.Show();
        }

        /// <summary> 清空接收缓存  防止在加载时模拟 与终端并发产生干扰 </summary>
        public void clearBuffer()
        {
            // Drops any partial frame so that stale bytes do not merge with the next packet.
            if (m_recCmd != null)
            {
                m_recCmd.Clear();
            }
        }

        private void recallAllFinish(object sender, string presetName)
        {
            try
            {
                // The flag and the handler are cleared first, so that late packets are no longer
                // treated as recall data.
                isRecallAllRunning = false;
                presetConfigWin.OnRecallAllFinishedEvent -= recallAllFinish;
                if (!isSaveAs)
                {
                    // 数据无变化存储到指定的路径上
                    saveAllPresetIntoFile(presetName, CMatrixData.matrixData.ioCommons, Settings.Default["PresetUrl"].ToString());
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        loadPresetList();
                        RecallStopTimer.Start();
                        haveLoadPresetName = presetName;
                        haveLoadPreset = true;
                        this.newPresetName.Visibility = Visibility.Hidden;
                    }));
                }
                else
                {
                    // Save-as runs its dialog on the UI thread. Cancelling closes the config
                    // window with its message flag set, and nothing is written.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        saveFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                        saveFileDialog.Filter = "M-8080DSystemPreset File|*.MSPF";
                        saveFileDialog.OverwritePrompt = true;
                        CMatrixData.ConfigWindProcing = false;
                        if (saveFileDialog.ShowDialog() == true)
                        {
                            string url = saveFileDialog.FileName;
                            Settings.Default["PresetUrl"] = url;
                            Settings.Default["PresetName"] = presetName;
                            Settings.Default.Save();

                            //保存到内部
                            saveAllPresetIntoFile(presetName, CMatrixData.matrixData.ioCommons, url);
                            this.newPresetName.Visibility = Visibility.Hidden;
                            isSaveAs = false;

                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                            {
                                loadPresetList();
                            }));

                            RecallStopTimer.Start();
                            haveLoadPresetName = presetName;
                            haveLoadPreset = true;
                        }
                        else
                        {
                            presetConfigWin.isShowMessage = true;
                            presetConfigWin.Close();
                        }
                    }));
                }
            }
            catch (Exception err)
            {
                Debug.WriteLine(err.ToString());
            }
            finally
            {
                // isSaving clears one second later. The heartbeat trigger is sent in every case;
                // it only turns the heartbeat on if page 0 is showing and no load or save is
                // flagged.
                Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(1000);
                }).ContinueWith((_) =>
                           {
                               return isSaving = false;
                           });
                CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_AckLoopTrigger, 1);
            }
        }

        /// <summary> 网络数据包接受 - 1293实现Package unity </summary>
        private void recByte(String ip, byte ch)
        {
            // The first three bytes must be 0x01, 0x20, 0x03, otherwise the buffer restarts. A
            // wrong byte is discarded, not retried as a new start.
            if (m_recCmd.Count() == 0 && ch != 0x01)
            {
                m_recCmd.Clear();
                return;
            }
            if (m_recCmd.Count() == 1 && ch != 0x20)
            {
                m_recCmd.Clear();
                return;
            }
            if (m_recCmd.Count() == 2 && ch != 0x03)
            {
                m_recCmd.Clear();
                return;
            }
            m_recCmd.Add(ch);

            // Once 11 bytes are in, bytes 3–4 give the total frame length. Worked example: 00 0D
            // means 13, so the thirteenth byte completes the frame and must be 0x40.
            if (m_recCmd.Count() >= 11)
            {
                int wWordSize = m_recCmd[3] * 256 + m_recCmd[4];
                if (m_recCmd.Count() == wWordSize)
                {
                    if (m_recCmd[wWordSize - 1] == 0x40)
                    {
                        List<byte> copyList = new List<byte>(m_recCmd);

                        // A frame that fails CMatrixData.CheckSum is dropped whole.
                        if (!CMatrixData.CheckSum(copyList))
                        {
                            m_recCmd.Clear();
                            return;
                        }
                        // In UDP mode a frame whose second-to-last byte is 0x55 is a fragment. Its
                        // source address is read from bytes 17–20, and CutDataManager.AddPackage
                        // returns the rebuilt packet, or null while parts are still missing.
                        if (m_recCmd[wWordSize - 2] == 0x55 && !CMatrixData.IsTcpMode)
                        {
                            string remoteIP = string.Format("{0}.{1}.{2}.{3}", copyList[17], copyList[18], copyList[19], copyList[20]);
                            Debug.WriteLine(remoteIP);
                            List<byte> packByte = null;

                            packByte = CutDataManager.AddPackage(copyList, remoteIP);
                            if (packByte != null)
                            {
                                convertData(ip, packByte);
                            }
                            m_recCmd.Clear();                          
                        }
                        else
                        {
                            convertData(ip, new List<byte>(m_recCmd.ToArray()));
                            m_recCmd.Clear();
                        }
                    }
                    else
                    {
                        m_recCmd.Clear();
                    }
                }
                // A length field smaller than the bytes already held, for example 5 with 11 bytes
                // buffered, clears the buffer.
                if (m_recCmd.Count() > wWordSize)
                {
                    m_recCmd.Clear();
                }
            }

        }

        #region 定时查询状态
        #region FirstPage
        private void refreshTimerTick(object sender, EventArgs e)
        {
        }
        #endregion

        #region PresetPage

        private void Save_DevicesPreset_Click(object sender, RoutedEventArgs e)
        {
            // Same as mSave_Click, but also flags isSaving.
            isSaving = true;
            CopyDeviceList();
            isSaveAs = false;
            recallAllDeviceData(this.haveLoadPresetName);
        }

        private void saveAllFinished(object sender, string presetName)
        {
            try
            {
                // Ends a load. ConfigWindProcing and isLoadingSaving are cleared, and
                // loadingFinishTime starts the 30-second guard. After a short pause and a
                // dispatcher pump, the heartbeat is turned back on.
                if (presetConfigWin != null)
                {
                    presetConfigWin.ShowFinished();
                }
                presetConfigWin.onSaveAllFinishedEvent -= saveAllFinished;
                CMatrixData.ConfigWindProcing = false;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    if(CMatrixData.OXLoadSaveOffLine)
                    {
                        closeAllItems();
                    }
                }));

                CMatrixData.isLoadingSaving = false;
                loadingFinishTime = System.DateTime.Now;
                System.Threading.Thread.Sleep(200);
                MatrixSystemEditor.common.DispatcherHelper.DoEvents();
                setAckLoop(true);
            }
            catch (System.Exception err)
            {
                // The finish time is stamped even on failure, so the guard still applies.
                loadingFinishTime = System.DateTime.Now;
                System.Diagnostics.Debug.WriteLine(err.ToString());
            }
        }

        private void saveAllFinishedTabClick(object sender, string presetName)
        {
            try
            {
                if (presetConfigWin != null)
                {
                    presetConfigWin.ShowFinished();
                }
                presetConfigWin.onSaveAllFinishedEvent -= saveAllFinishedTabClick;


            }
            catch (System.Exception err)
            {
                System.Diagnostics.Debug.WriteLine(err.ToString());
            }
        }

        private string saveAllPresetIntoFile(string presetFileFloderName, List<IOCommon> ioCommons, string filePath)
        {
            System.Diagnostics.Debug.WriteLine("写入到 " + filePath);
            // Writes the whole list to filePath. The folder path it returns is only computed, not
            // created.
            FileIOUtility.WriteToBinaryFile(filePath, ioCommons, false);

            return AppDomain.CurrentDomain.BaseDirectory + "/presetData/" + presetFileFloderName;
        }

        private void SaveAs_DevicesPreset_Click(object sender, RoutedEventArgs e)
        {
            InfoConfigWindow infoWin = new InfoConfigWindow()
            {
                Title = LocalizationXamManager.GetString("SaveDevicePresetName")
            };
            if (infoWin.ShowDialog() == true)
            {
                // Spaces are removed, so "My Hall" becomes "MyHall". A name already in presetList
                // is refused, and an empty name is ignored.
                string info = infoWin.newlInfo.Replace(" ", "");
                foreach (var item in presetList)
                {
                    if (item.Equals(info))
                    {
                        MessageBox.Show("The name already exists.Please try again. ");
                        return;
                    }
                }
                if (string.IsNullOrEmpty(info))
                {
                    return;
                }

                isSaveAs = true;
                isSaving = true;

                recallAllDeviceData(info);
            }
        }

        private string savePresetIntoFile(string presetFileFloderName, List<IOCommon> ioCommons)
        {
            // Writes one file per device into the preset's folder, each named "AppID_DevID", the
            // format that LoadLocalFile parses.
            String fileFloder = AppDomain.CurrentDomain.BaseDirectory + "/presetData/" + presetFileFloderName;
            if (!Directory.Exists(fileFloder))
            {
                Directory.CreateDirectory(fileFloder);
            }

            foreach (IOCommon iOCommon in ioCommons)
            {
                string filePath = AppDomain.CurrentDomain.BaseDirectory + "/presetData/" + presetFileFloderName + "/" + iOCommon.AppID + "_" + iOCommon.DevID;
                System.Diagnostics.Debug.WriteLine("写入到 " + filePath);
                FileIOUtility.WriteToBinaryFile(filePath, iOCommon, false);
            }

            return AppDomain.CurrentDomain.BaseDirectory + "/presetData/" + presetFileFloderName;
        }

        /// <summary> 显示设备列表 </summary>
        private void showDeviceList(int flag)
        {
            // Only flag 3 is handled: it reloads the RPM list and makes its first entry the
            // current RPM target.
            if (flag > 1 && searchDevPage != null)
            {
                List<NDevInfo> mDevInfoList = null;
                int deviceIndex = 0;
                switch (flag)
                {
                    case 3:// RPM200
                        m_rpmSeriesDevList = searchDevPage.iteral_getMachineRPMSeries_strDeviceIDList();
                        mDevInfoList = m_rpmSeriesDevList;
                        if (mDevInfoList.Count > 0)
                        {
                            CMatrixData.matrixData.rpmDevProvision.pMachineID = (ushort)mDevInfoList[deviceIndex].MachineID;
                            CMatrixData.matrixData.rpmDevProvision.pDeviceID = (ushort)mDevInfoList[deviceIndex].DeviceID;
                            CMatrixData.matrixData.sendCMD_recallRPMCurrence();
                        }
                        break;
                 
                    default:
                        break;
                }
            }
        }

        private void stopTimer_Tick(object sender, EventArgs e)
        {
            Thread.Sleep(1);
            // Runs once after a save: the config window shows that it has finished, and the
            // load/save guard starts from now.
            if (presetConfigWin != null)
            {
                this.presetConfigWin.ShowFinished();
                loadingFinishTime = System.DateTime.Now;
            }
            RecallStopTimer.Stop();
        }

        /// <summary> UDP 接收数据 </summary>
        private void UdpByteReceive(String ipaddress, byte[] data)
        {
            // UDP data goes through the same byte framer as TCP, and shares its buffer.
            for (int i = 0; i < data.Length; i++)
            {
                recByte(ipaddress, data[i]);
            }
        }
        #endregion FirstPage
        #endregion

        private void Udpset_Click(object sender, RoutedEventArgs e)
        {
            UdpCopnfigWindow udp = new UdpCopnfigWindow();
            udp.Show();
        }

        #region 与界面存在交互的单元界面

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The pages must exist before showPage(0). After the title and mode text, the list is
            // rescanned, the watchdog started and the heartbeat enabled.
            initGUI();

            this.Title = MatrixSystemEditor.common.CDefine.MatrixName + " " + MatrixSystemEditor.common.CDefine.MatrixVer;

            showPage(0);
            ModeText.Text = CMatrixData.IsTcpMode ? MatrixSystemEditor.Language.LocalizationXamlManager.GetString("SASMode") :
                                                    MatrixSystemEditor.Language.LocalizationXamlManager.GetString("SWDMode");
            ackCheckLoopTimer = true;
            this.presetNametb.Text = "Default";
            this.IsFirstLoad = false;
            this.loadPresetList();

            RefreshDevices_OnlinePage();
            CMatrixData.isLoadingSaving = false;
            SystemWatchDog.Start();
            setAckLoop();
        }

        /// <summary> 窗口消息处理 </summary>
        private void WindowMsg_recevierWndProc(object sender, MessageEventArgs e)
        {
            // Only MainWindow_MSG_Transfer is handled. lParam points at a COPYDATASTRUCT whose
            // preWph is the command, and preWpl or the byte payload carry the argument.
            if (e.Message == LConst.MainWindow_MSG_Transfer)
            {
                COPYDATASTRUCT mystr = new COPYDATASTRUCT();
                Type mytype = mystr.GetType();
                mystr =
                    (COPYDATASTRUCT)Marshal.PtrToStructure(e.lParam, mytype);
                switch (mystr.preWph)
                {
                    case LConst.PCMD_ACKLoop:
                        loopAckMessage(mystr.getBitAry());
                        break;
                    case LConst.PCMD_NotifACKStatus:
                        ackNotifyProcess(mystr.getBitAry());
                        break;
                    case LConst.PCMD_UpdateCommLed:
                       setCommLed_Tx(true);
                        break;
                    // Message code 1538 closes this window.
                    case 1538:
                        this.Close();
                        break;
                    case SyncEventCode.SEARCH_DEVICE:
                        showPage(0);
                        break;
                    case LConst.PCMD_NoteTCPMainDevPrompt:
                        runDisconNote();
                        break;
                    case LConst.PCMD_AckLoopTrigger:
                        // Value 0 stops the heartbeat unless page 0 is showing with no load or
                        // save. Any other value restarts it only on page 0 with no load or save.
                        if (mystr.preWpl == 0)
                        {
                            Debug.WriteLine("current pageindex is " + currentPageindex);
                            if(currentPageindex != 0|| (currentPageindex==0&&CMatrixData.isLoadingSaving))
                            {
                                setAckLoop(false);
                            }                            
                        }
                        else if (currentPageindex == 0 && !CMatrixData.isLoadingSaving)
                        {
                            setAckLoop();
                        }
                        break;
                    default: break;
                }
            }
        }
        #endregion

        /// <summary>
        /// The current load or save window. Each flow replaces it, and the finish callbacks read
        /// it.
        /// </summary>
        public ConfigWindows.PresetConfigWindow presetConfigWin;

        /// <summary>
        /// Round counter for sendCMD_Ackto_checkAll; its parity decides which probes go out.
        /// </summary>
        int ackRoundCount = 0;
        private bool isSaving = false;

        #region for各种指示灯显示
        public void sendMSG_note_RPM200Page(int hcmd, int lcmd)
        {
            CMDSender.sendMsgWithoutData(MatrixCMD.RPMGUIClass, MatrixCMD.RPMGUIClass, hcmd, lcmd, 0);
        }

        /// <summary>
        /// Sends to the DSP page with the device ID, so the page can tell which main device the
        /// update is for.
        /// </summary>
        public void sendMSG_note_MatrixAVIII(int hcmd, int lcmd, int devID)
        {
            CMDSender.sendMsgWithoutData(MatrixCMD.DSPPageGUIClass, MatrixCMD.DSPPageGUIClass, hcmd, lcmd, devID);
        }

        public void sendMSG_note_MatrixAVIII(int hcmd, byte[] data, int devID)
        {
            // Overload that sends a byte payload, for example the two EQ indexes, with the
            // sub-value fixed at 0.
            CMDSender.sendMsgWithData(MatrixCMD.DSPPageGUIClass, MatrixCMD.DSPPageGUIClass, data, hcmd, 0, devID);
        }

        public void sendMSG_note_RIO200(int hcmd, int lcmd)
        {
            CMDSender.sendMsgWithoutData(MatrixCMD.RIOUIClass, MatrixCMD.RIOUIClass, hcmd, lcmd, 0);
        }

        public void sendMSG_note_RVA200(int hcmd, int lcmd)
        {
            CMDSender.sendMsgWithoutData(MatrixCMD.RVAGUIClass, MatrixCMD.RVAGUIClass, hcmd, lcmd, 0);
        }

        public void sendMSG_note_RVA200(int hcmd, byte[] data)
        {
            CMDSender.sendMsgWithData(MatrixCMD.RVAGUIClass, MatrixCMD.RVAGUIClass, data, hcmd, 0, 0);
        }
        #endregion

        private void DeleteAll_Click(object sender, RoutedEventArgs e)
        {
            // After confirmation, empties the page, resets the model without rescanning, clears
            // the config page and resets the link counters.
            if (MessageBox.Show("Are you sure you want to delete all device?", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                searchDevPage.ClearListUpdate();
                RefreshDevices_OnlinePage(false);

                if (deviceConfigPage != null)
                {
                    deviceConfigPage.clearDevices();
                    Connetedflag = 0;
                    hasConnected = false;
                }
            }
        }

        private void loadOffLine_Click(object sender, RoutedEventArgs e)
        {
            // Switches to offline mode before the dialog, so the incoming-packet and heartbeat
            // paths stand down. A cancelled dialog only resumes online judgement and stays
            // offline.
            GC.Collect();
            switchOnline_offLineMode(1);          
            pauseLedSwitch(true);
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            openFileDialog.Filter = "M-8080DSystemPreset File|*.MSPF";
            openFileDialog.CheckFileExists = true;
            if (openFileDialog.ShowDialog() == true)
            {

                // The lists are emptied so that only the file's devices remain, and the load then
                // runs against them.
                searchDevPage.ClearListUpdate();
                deviceConfigPage.clearDevices();

                string url = openFileDialog.FileName;
                if (File.Exists(url))
                {
                    CMatrixData.load_OpenDataNotFullyFinished = false;
                    CMatrixData.matrixData.ioCommons.Clear();
                    Settings.Default["PresetUrl"] = url;

                    string fileName = openFileDialog.SafeFileName;
                    int numCount = fileName.Length - 5;
                    string presetFileName = fileName.Substring(0, numCount);
                    doBeforeLoading();

                    Settings.Default["PresetName"] = presetFileName;
                    this.newPresetName.Visibility = Visibility.Hidden;
                    string presetName = presetFileName;
                    Settings.Default.Save();
                    watchLoadSaveTimer.Start();
                    try
                    {
                        showPage(0);
                        isLoadAllRunning = true;
                        searchDevPage.stopScanTimer();

                        CopyDeviceList();
                        LoadAllLocalFile(url);
                        presetConfigWin = new PresetConfigWindow()
                        {
                            parentWin = this,
                            isExportToFileMode = false,
                            presetName = presetName
                        };
                        CMatrixData.ConfigWindProcing = true;
                        presetConfigWin.onSaveAllFinishedEvent += saveAllFinished;
                        presetConfigWin.Show();
                        presetNametb.Text = CMatrixData.matrixData.m_A8Cover.nameCurrentSence();
                        haveLoadPresetName = presetName;
                        haveLoadPreset = true;
                    }
                    catch
                    {
                        isLoadAllRunning = false;
                        watchLoadSaveTimer.Stop();
                        pauseLedSwitch(false);
                    }
                }
            }
            else
            {
                pauseLedSwitch(false);
            }
        }

        private void saveOffLine_Click(object sender, RoutedEventArgs e)
        {            
            // Offline save needs at least one listed device, then reads back through the
            // export-mode config window and asks for a file name.
            switchOnline_offLineMode(1);
            if (searchDevPage == null)
            {
                return;
            }
            int currentDevices = searchDevPage.m_devInfoList.Count;
            if (currentDevices < 1)
            {
                MessageBox.Show("No device in the device list!");
                return;
            }
            CMatrixData.load_OpenDataNotFullyFinished = false;
            isSaveAs = true;
            pauseLedSwitch(true);
            recallAllDeviceData("");
        }
        public void switchOnline_offLineMode(int OffLineflag=0)
        {
            // Flag 1 enables the offline load and save items, disables the online actions and sets
            // the offline flag. Any other value reverses this.
            if(OffLineflag == 1)
            {
                saveOffLine.IsEnabled = true;
                loadOffLine.IsEnabled = true;
                addIDMenu.IsEnabled = false;
                mOpen.IsEnabled = false;
                mSaveAs.IsEnabled = false;
                mItemConfigId.IsEnabled = false;
                CMatrixData.OXLoadSaveOffLine = true;
                ModeText.Text = "Offline Mode";
            }
            else
            {
                CMatrixData.OXLoadSaveOffLine = false;
                saveOffLine.IsEnabled = false;
                loadOffLine.IsEnabled = false;
                addIDMenu.IsEnabled = true;
                mOpen.IsEnabled = true;
                mSaveAs.IsEnabled = true;
                mItemConfigId.IsEnabled = true;
                ModeText.Text = "";
            }
        }
        private void MetroWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading clears hasConnected, so the watchdog raises no disconnect notice.
            hasConnected = false;
        }
    }
}
