/*
 * Drives the editing page for one matrix DSP device: 24 channel faders with dB text boxes, mute
 * switches, level meters, channel-name editors, and a frame that shows one of several tab
 * sub-pages (channel DSP, sub-matrix, ducker, FBC, auto-mixer, save/load, system). Device state
 * lives in the shared CMatrixData.matrixData.m_A8Cover. A user edit writes that state first, then
 * either sends a command to the connected device or redraws the control from the stored value.
 * Device replies arrive as DSPPageGUIClass window messages; WindowMsg_recevierWndProc reads a
 * command number from the copied structure and refreshes the matching sub-page or control from the
 * shared data. A 4-second timer keeps the link alive, and an 18-second timer resends a memory
 * import package up to five times. A separate verify path connects to scanned IPs, assembles their
 * reply bytes in a shared buffer and accepts matching 40-byte frames as new modules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using CommLibrary;
using System.Diagnostics;

using Microsoft.Win32;
using System.IO;
using MatrixSystemEditor.common;
using System.Net.Sockets;
using DanteLib;
using MatrixSystemEditor.commom;
using System.Windows.Threading;
using MatrixSystemEditor.DSPpages;
using MatrixSystemEditor.Language;
using Lib.Controls;


namespace MatrixSystemEditor.PageLeveII
{
    /// <summary>
    /// Interaction logic for DSPPage.xaml
    /// </summary>
    public partial class DSPPage : Page
    {
        private DSPWindow _parentDSPWin;
        public Controls.NewDeviceModule newDeviceModule;
        /// <summary>
        /// Set to true when message 96 reports that the current scene was recalled, and back to
        /// false in Page_Loaded just before a new recall request is sent.
        /// </summary>
        public bool HasRecall
        {
            get { return hasRecall; }
            set { hasRecall = value; }
        }
        private bool hasRecall;
        public DSPWindow ParentDSPWindow { get { return _parentDSPWin; } set { _parentDSPWin = value; } }
        private MainWindow _parentMainWin;

        /// <summary>
        /// Selected channel, 0..23. Channels 0-11 belong to head tab 0 and 12-23 to head tab 2.
        /// Several message cases (81, 83, 84, 86, 122, 126) refresh this channel rather than the
        /// one named in the message.
        /// </summary>
        public int currentchindex;
        /// <summary>
        /// Both timers are created by their initialisers and then given their interval and Tick
        /// handler in the constructor; they stay stopped until a load, a recall or a memory import
        /// starts them.
        /// </summary>
        public DispatcherTimer ackTimer = new DispatcherTimer();
        public DispatcherTimer loadMemoryTimer = new DispatcherTimer();

        /// <summary>
        /// Slot n holds the XAML slider named islider_n and text box ichEd_n, filled by
        /// initialFaderSlider; updateSingleSlider_fromData reads both arrays by channel index.
        /// </summary>
        private Cs_Slider[] ch_Sliders = new Cs_Slider[24];
        private TextBox[] ch_TextBox = new TextBox[24];

        private MessageReceiver m_MsgRecver;

        public const int Limit_Len = 8;
        private int circleCounter;
        private bool recallReturn;
        /// <summary>
        /// Set back to zero before every command sent from a user edit and when LoadData or a
        /// memory load starts.
        /// </summary>
        public int onLineCheckCounter;
        /// <summary>
        /// Cleared when messages 92, 93, 95 or 135 arrive.
        /// </summary>
        public bool isDefaultSetting_beging;
        /// <summary>
        /// Guards the low-firmware warning in refreshAllpages: set when the box is shown and
        /// cleared by a worker task one second later, so repeated recalls within that second show
        /// no second box.
        /// </summary>
        private bool isShowVerWarn;
        /// <summary>
        /// Set by message 96 so that the next refreshAllpages runs its firmware-version gate once;
        /// refreshAllpages clears it again.
        /// </summary>
        private bool isRecall;
        private int tb_textChanged;
        /// <summary>
        /// True between Page_Loaded and Page_Unloaded. Device-name, relay and GPI refreshes and
        /// meter redraws from messages are skipped while it is false.
        /// </summary>
        public bool pageActive;

        public MainWindow ParentMainWindow
        {
            get
            { return _parentMainWin; }
            set
            {
                // Besides storing the window, the setter makes the main window the owner of the
                // unlock window and tags that window with this page, so the owner is in place
                // before popupPwdWindow shows it.
                this._parentMainWin = value;
                this.unlockW.Owner = value;
                this.unlockW.Tag = this;
            }
        }

        private NoteLockPwdWindow unlockW = new NoteLockPwdWindow();
        /// <summary>
        /// The two file dialogs are static and so are shared by every DSPPage instance; each use
        /// resets the start folder and filter before showing.
        /// </summary>
        private static SaveFileDialog saveDlg = new SaveFileDialog();
        private static OpenFileDialog openDlg = new OpenFileDialog();
        /// <summary>
        /// Static receive buffer shared by all verify sockets; verifyReadByte appends to it and
        /// onVerifyReceiveByte locks it while feeding bytes, so one socket's bytes are processed at
        /// a time.
        /// </summary>
        private static List<byte> m_recCmd = new List<byte>();

        /// <summary>
        /// IPs that have already produced an accepted verify frame; an IP in this list is ignored
        /// for the rest of the scan. startScanUpdate clears it.
        /// </summary>
        List<string> verifyIPList = new List<string>();
        /// <summary>
        /// One shared object overwritten for each verified device, so it holds only the last
        /// device's details.
        /// </summary>
        CDeviceInfo verifyDevinfo = new CDeviceInfo();
        /// <summary>
        /// Ticks of loadMemoryTimer since resetLoadtimerStatus last ran; the fifth tick ends the
        /// retries.
        /// </summary>
        private int repeatCount = 0;
        public DSPPage(int DeviceID)
        {
            // InitializeComponent has to run before initAllTabpages and the FindName lookups in
            // initialFaderSlider and initialButtonRightClick, because they need midFrame and the
            // named XAML elements.
            _currentPageindex = 0;
            CMatrixData.shareData();
            InitializeComponent();
            initAllTabpages();
            
            isSerialModeType = true;
            initialFaderSlider();            
            initialButtonRightClick();
            if (m_MsgRecver == null)
            {
                // The receiver handles only DSPPageGUIClass messages; the handler is attached
                // here, but m_MsgRecver.Register is called in DSPPage_Loaded, so messages reach
                // the page once it has loaded.
                m_MsgRecver = new MessageReceiver(MatrixCMD.DSPPageGUIClass, null);
            }
            m_MsgRecver.WndProc += new EventHandler<MessageEventArgs>(WindowMsg_recevierWndProc);
            if (ackTimer == null)
            {
                ackTimer = new DispatcherTimer();
            }
            // The ACK timer is given its 4-second interval and handler but left stopped;
            // DSPPage_Loaded, Page_Loaded and several message cases start it.
            ackTimer.Interval = new TimeSpan(0, 0, 4);
            ackTimer.Tick += new EventHandler(ackTimer_Tick);
            ackTimer.Stop();

            if (loadMemoryTimer == null)
                loadMemoryTimer = new DispatcherTimer();
            // With 18 seconds per tick and a limit of five ticks, a memory import is retried for
            // about 90 seconds after resetLoadtimerStatus(true) before LoadMemoryTimer_Tick gives
            // up.
            loadMemoryTimer.Interval = new TimeSpan(0, 0, 18);
            loadMemoryTimer.Tick += new EventHandler(LoadMemoryTimer_Tick);
            loadMemoryTimer.Stop();

            if (verifyIPList == null)
            {
                verifyIPList = new List<string>();
            }
            this.Loaded += DSPPage_Loaded;
            // presetLoadExportMemory receives the payload of each PCMD_LoadExportMemory message
            // sent through the Messenger, so load or export steps started elsewhere can start or
            // stop the retry timer.
            localAVS.ViewModels.VMSGModule.Messenger.Register(7, 7, LConst.PCMD_LoadExportMemory, presetLoadExportMemory);
        }
        /// <summary>
        /// external preload and export memory complete or fail
        /// </summary>
        /// <param name="mobjs"></param>
        private void presetLoadExportMemory(byte[] mobjs)
        {
            // Only a one-byte payload acts: 1 calls resetLoadtimerStatus(true), which starts the
            // retry timer, and any other byte stops it. A null payload or one of another length is
            // ignored.
            if (mobjs != null)
            {
                if (mobjs.Length == 1)
                {
                    resetLoadtimerStatus(mobjs[0] == 1);
                }
            }
        }
        private void LoadMemoryTimer_Tick(object sender, EventArgs e)
        {
            // Each tick counts one attempt and, while isNeedRepeatSendMemoryPackage is still set,
            // resends the package at PKMemoryExportindex. Example: the timer starts at 0 s, ticks
            // at 18, 36, 54, 72 and 90 s, and the fifth tick sends one last time and then stops.
            repeatCount++;
            Debug.WriteLine("loadmemory timer check now............");
            if (CMatrixData.matrixData.isNeedRepeatSendMemoryPackage)
            {
                Debug.WriteLine("loadmemory timer check now..sendcmd..........");
                CMatrixData.matrixData.sendCMD_ImportLocalMemoryDataToDevice(CMatrixData.matrixData.PKMemoryExportindex); 
            }
            if (repeatCount >= 5)
            {
                // On the fifth tick the counter and the resend flag are cleared and the timer
                // stops, so a later resetLoadtimerStatus(true) begins a fresh five-tick cycle.
                repeatCount = 0;
                CMatrixData.matrixData.isNeedRepeatSendMemoryPackage = false;
                loadMemoryTimer.Stop();

                // processImport(0xFF) tells the save/load page that the import ended without
                // completion. Background priority queues it after pending UI work, and the
                // null-conditional call skips it when savePge is missing.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() => {
                    savePge?.processImport(0xFF);
                }));
            }
        }
        

        #region 时间调度

        private void DSPPage_Loaded(object sender, RoutedEventArgs e)
        {
            // 每台 A8 各有一页，显示中的这页接收 DSPPageGUIClass 的消息
            m_MsgRecver.Register();
            // Starting the ACK timer and asking for the current scene here means message 96
            // arrives later and runs refreshAllpages; turnChanel(0, true) selects channel 0 and
            // head tab 0 in the meantime.
            ackTimer.Start();
            CMatrixData.matrixData.sendCMD_recallCurrence(false);
            turnChanel(0, true);   //通道0对应tab0
        }

        public void runSyncWindow()
        {
           
        }

        public void cxhWindow()
        {
            // runSyncWindow has no body, so a connected call does nothing further.
            if (CMatrixData.isConnected())
            {
                runSyncWindow();
            }
        }

        public void clearTimer()
        {
            // Stops only the ACK timer; loadMemoryTimer keeps running if a memory import is under
            // way.
            ackTimer.Stop();
        }


        //四秒的定时器 目的是 定时发ack 保持通畅
        private void ackTimer_Tick(object sender, EventArgs e)
        {
            // DispatcherTimer ticks run on the UI thread, so this 2 ms sleep pauses the UI. The
            // ACK is sent only while the shared NetCilent exists and reports a connection.
            Thread.Sleep(2);
            if (NetCilent.netCilent != null && NetCilent.netCilent.isConnected())
            {
                CMatrixData.matrixData.sendCMD_ACK();
            }
        }

        #endregion

        #region 界面刷新

        public void showDeviInfo()
        {
            // The title is built from the localized device-name resource, so it follows the
            // current UI language.
            Title = LocalizationXamlManager.GetString("MatrixA8Name") + " Editor";
        }


        private void onListeningDo(object sender, EventArgs e)
        {
            Debug.WriteLine("on listening check.....outside");
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
            }));
        }

        //发送 关闭局域网搜索的进度 消息
        public void sendMSG_note_closeLoding()
        {
            // Posts a LoadLEDGUIClass message with no payload; message case 96 calls this after a
            // recall so that the window holding that loading indicator can react.
            CMDSender.sendMsgWithoutData(MatrixCMD.LoadLEDGUIClass, MatrixCMD.LoadLEDGUIClass, 0, 0, 0);
        }



        //双字节消息处理
        private void WindowMsg_recevierWndProc(object sender, MessageEventArgs e)
        {
            // Only message DSPPageGUIClass is handled. preWph carries the command and preWpl the channel, row
            // or step.
            if (e.Message == MatrixCMD.DSPPageGUIClass)
            {
                // e.lParam must point to a COPYDATASTRUCT, which is copied out with
                // Marshal.PtrToStructure before any field is read; the sub-pages then pull their
                // values from CMatrixData rather than from the message.
                COPYDATASTRUCT copyData = new COPYDATASTRUCT();
                Type type = copyData.GetType();
                copyData = (COPYDATASTRUCT)Marshal.PtrToStructure(e.lParam, type);
                int preTag = copyData.preWpl;
                Debug.WriteLine("接收CMD--------------" + copyData.preWph);
                switch (copyData.preWph)
                {
                    case 12:
                    case 89:
                        // For 12 and 89 the system page always re-reads the device name, while the
                        // active-mode label is updated only after prepareForParalConnect has set
                        // isSerialModeType to false.
                        sysPge.updateDeviceName();
                        if (!isSerialModeType)
                        {
                            setActiveModeName(CMatrixData.matrixData.m_A8Cover.nameofDevice());
                        }
                        break;
                    case 67:
                        // Mode 0 of updateNoiseJustControl_fromData is used for the expander/gate
                        // reply; cases 71 and 72 use mode 1 for the compressor.
                        dspChangePge.updateNoiseJustControl_fromData(preTag, 0);
                        Debug.WriteLine("over..receive message channel input expGate....");
                        break;
                    case 69:
                    case 70:
                        {
                            // For 69 and 70 the payload bytes carry the EQ band in byte 0 and the
                            // channel in byte 1, not preWpl; the update call takes the channel
                            // first.
                            byte[] bitAry = copyData.getBitAry();
                            int eqIndex = bitAry[0];
                            int eqChIndex = bitAry[1];
                            dspChangePge.updateEQPart_fromData(eqChIndex, eqIndex);
                            Debug.WriteLine("over..receive message inputEQ..eqindex: {0} channel index {1}", eqIndex, eqChIndex);
                        }
                        break;
                    case 71:
                    case 72:
                        {
                            Debug.WriteLine("receive  ioinput comp  chindex is {0}  cmd is  {1}", preTag, copyData.preWph);
                            int compIndex = preTag;
                            // 71 and 72 share one handler; 72 shifts the channel into the upper
                            // half. Example: preWpl 3 with command 72 gives compIndex 15, while
                            // with 71 it stays 3.
                            if (copyData.preWph == 72)
                            {
                                compIndex += 12;
                            }
                            dspChangePge.updateNoiseJustControl_fromData(compIndex, 1);
                        }
                        break;
                    case 73:
                    case 74:
                        Debug.WriteLine("over..receive message channel delay...chindex {0}", preTag);
                        dspChangePge.updateDelay_fromData(preTag);
                        break;
                    case 75:
                        Debug.WriteLine("ducker param receive begin..................");
                        duckPgeNew.updateDuckerParameterFromData(preTag);
                        Debug.WriteLine("ducker parameters message receive over....");
                        break;
                    case 76:
                    case 100:
                        duckPgeNew.updateSinglePriorityFromData(preTag);
                        Debug.WriteLine("ducker input mixer message receive over....");
                        break;
                    case 77:
                        subMatrixPge.updateSetup();
                        break;
                    case 78:
                        try
                        {
                            // Rows from 20 up skip the sub-matrix but still refresh the FBC
                            // switchers.
                            if (preTag < 20)
                            {
                                subMatrixPge.updateMatrixWithRow_fromData(preTag);
                            }
                            fbcPge.updateWholeFBCMatrixSwitcher_fromData();
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex.ToString());
                        }
                        Debug.WriteLine("over..receive message matrix.command. matrix row is :{0}", preTag);
                        break;
                    case 81:
                        Debug.WriteLine("receive cmd message sensitivity command over...............");
                        dspChangePge.updateSensitivity(currentchindex);
                        break;
                    case 83:
                    case 84:
                        Debug.WriteLine("over..receive channel  message eqflat...");
                        dspChangePge.updateWholeEQControl_fromData(currentchindex);
                        break;
                    case 86:
                        Debug.WriteLine("receive cmd message dc48vflag command over...............");
                        dspChangePge.updateDC48V(currentchindex);
                        break;
                    case 87:
                        autoMxPge.updateAutoMixerParam_fromData();
                        break;
                    case 88:
                        if (pageActive)
                        {
                            sysPge.updateDeviceName();
                        }
                        break;
                    case 90:
                        Debug.WriteLine(preTag);
                        // Only indexes 0-23 have a channel button to rename, but the sub-matrix
                        // page is told about every index, including higher ones.
                        if (preTag < 24)
                        {
                            updateSingleChanelName(preTag);
                        }
                        subMatrixPge.updateChannelName(preTag);
                        break;
                    case 92:
                    case 93:
                        // 92 and 93 only return to tab 0 and channel 0; 95 and 135 also reset
                        // communication status, stop the system page spinner and redraw every page
                        // from data.
                        isDefaultSetting_beging = false;
                        turnHeadPageWithiTag(0);
                        turnChanel(0, true);
                        break;
                    case 95:
                    case 135:
                        isDefaultSetting_beging = false;
                        CMatrixData.matrixData.resetCommunicateStatus();
                        sysPge.setRotateSpinStatus(false);
                        refreshAllpages();
                        turnHeadPageWithiTag(0);
                        turnChanel(0, true);
                        break;
                    case 96:
                        // Recall-complete handling: marks the recall, restarts the ACK timer,
                        // closes the loading indicator and redraws with isRecall set, so
                        // refreshAllpages runs its firmware check first. A low-firmware warning
                        // and the lock window may follow before the main window's preset status is
                        // updated.
                        HasRecall = true;
                        recallReturn = true;
                        circleCounter = 0;
                        ackTimer.Start();
                        sendMSG_note_closeLoding();
                        isRecall = true;
                        refreshAllpages();
                        if (CMatrixData.matrixData.m_A8Cover.isLowFirmware())
                        {
                            MessageBox.Show(CDefine.Warning_LowMCUVer, "Low Firmware version upgrade reminder!");
                        }
                        ackTimer.Start();
                        popupPwdWindow();
                        Debug.WriteLine("接收F_RecallCurrentScene........................");
                        _parentMainWin.updateStatusPreset();
                        break;
                    case 97:
                        Debug.WriteLine("begin read message preset list....");
                        savePge.refreshPresetListBox();
                        ackTimer.Start();
                        break;
                    case 99:
                        if (pageActive)
                        {
                            Debug.WriteLine("receive cmd message sigmeter command over...............");
                            refreshAllMeters();
                        }
                        break;
                    case 101:
                        updateAllChanelMute_fromData();
                        Debug.WriteLine("over..receive message channel mute...");
                        break;
                    case 102:
                        // preWpl is the export step; step 24 ends the export, so the user is
                        // offered to save m_meoryRead to a file and the ACK timer, stopped while
                        // loading, is restarted.
                        savePge.processExport(preTag);
                        if (preTag == 24)
                        {
                            popupDialogForChoose();
                            ackTimer.Start();
                        }
                        break;
                    case 106:
                        // Import progress goes to the save/load page; step 24 ends the import, so
                        // the 18-second retry timer is stopped then.
                        savePge.processImport(preTag);
                        if (preTag == 24)
                        {
                            loadMemoryTimer.Stop();
                        }
                        break;
                    case 109:
                        if (pageActive)
                        {
                            sysPge.updateRelay();
                        }
                        Debug.WriteLine("receive cmd message relay command over...............");
                        break;
                    case 110:
                        fbcPge.updateFBCSetting_fromData();
                        break;
                    case 111:
                        // The FBC LEDs show the next step stored in the shared data; the EQ curve
                        // is redrawn only when preWpl is greater than zero.
                        fbcPge.updateFBCLedStatus(CMatrixData.matrixData.m_A8Cover.m_fbcNextStep);
                        if (preTag > 0)
                        {
                            fbcPge.fbcDrawEQ();
                        }
                        Debug.WriteLine("FBC getstatus.message.. over. status: {0}, nextstep:{1}.", preTag, CMatrixData.matrixData.m_A8Cover.m_fbcNextStep);
                        updateFBCShowTest(CMatrixData.matrixData.m_A8Cover.m_fbcNextStep);
                        break;
                    case 112:
                        // Only one clear flag is reset per message, with index 0 taking precedence
                        // over index 1; the FBC settings are redrawn either way.
                        if (CMatrixData.matrixData.m_A8Cover.m_FBCClearFlag[0] == 1)
                        {
                            CMatrixData.matrixData.m_A8Cover.m_FBCClearFlag[0] = 0;
                        }
                        else if (CMatrixData.matrixData.m_A8Cover.m_FBCClearFlag[1] == 1)
                        {
                            CMatrixData.matrixData.m_A8Cover.m_FBCClearFlag[1] = 0;
                        }
                        fbcPge.updateFBCSetting_fromData();
                        break;
                    case 120:
                    case 124:
                        Debug.WriteLine("receive msg... to proces phader gain..chindex " + preTag);
                        // preWpl picks the half to redraw: 0 refreshes faders 0-11 and any other
                        // value refreshes 12-23.
                        updateSliderCaseLeftoRight(preTag);
                        break;
                    case 122:
                    case 126:
                        dspChangePge.updatePolarity(currentchindex);
                        break;
                    case 134:
                        autoMxPge.updateAutoMixerCHSelect_fromData();
                        Debug.WriteLine("msg receive automixer chselect now...................");
                        break;
                    case 137:
                        popupPwdWindow();
                        break;
                    case 148:
                        subMatrixPge.updateAllChannelName();
                        break;
                    case 157:
                        if (pageActive)
                        {
                            sysPge.updateGpi();
                        }
                        Debug.WriteLine("receive cmd message relay command over...............");
                        break;
                    case 700:
                        Debug.WriteLine("tcp msg after connect and refresh now........");
                        // The switch to network mode is queued on the dispatcher;
                        // prepareForParalConnect stops the ACK timer and clears isSerialModeType.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                        {
                            prepareForParalConnect();
                        }));
                        break;
                    case 65533:
                        // The shared TCP connection is dropped only when connected in TCP mode, no
                        // configuration window is busy, and the client still reports a connection;
                        // the ACK timer stops and the meters are cleared in every case.
                        if (CMatrixData.isConnected() && CMatrixData.IsTcpMode && !CMatrixData.ConfigWindProcing && NetCilent.netCilent.isConnected())
                        {
                            NetCilent.netCilent.disConnect();
                        }
                        ackTimer.Stop();
                        dtInvoke(new updateDo(clearAllChanlMeter));
                        break;
                }
            }
        }
        public void popupDialogForChoose()
        {
            // The memory image read from the device is written as raw bytes, unchanged, to the
            // chosen file; the dialog starts in the application folder and asks before
            // overwriting.
            if (MessageBox.Show("Do you want to save to file ?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Debug.WriteLine("you choose yes item to save");
                saveDlg.InitialDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
                saveDlg.Filter = CDefine.FILE_MEMORY_Filter;
                saveDlg.OverwritePrompt = true;
                if (saveDlg.ShowDialog() == true)
                {
                    string strFile = saveDlg.FileName;
                    IOBinaryOperation.writeBinaryToFile(strFile, CMatrixData.matrixData.m_meoryRead);
                }
            }
        }
        public void updateAllChannelName()
        {
            // Renames channel buttons 0 to 23 from the stored channel names.
            for (int i = 0; i < 24; i++)
            {
                updateSingleChanelName(i);
            }
        }
        public void updateSingleChanelName(int chindex)
        {
            string tmpStr = "";
            CSwitcher ctobj = null;

            // A missing ichbtn_n element is skipped without error; the stored name is trimmed
            // before it is shown on the button.
            tmpStr = string.Format("ichbtn_{0}", chindex);
            ctobj = this.FindName(tmpStr) as CSwitcher;
            if (ctobj != null)
            {
                string newStr = CMatrixData.matrixData.m_A8Cover.nameOfChannel(chindex);
                Debug.WriteLine(tmpStr + " = " + newStr);
                LimitedStrProperty.SetStringContent(ctobj, newStr.Trim());
            }
        }

        /// <summary>
        /// 更新全界面
        /// </summary>
        public void refreshAllpages()
        {
            // Firmware gate: when the MCU version is below 32, the refresh was triggered by a
            // recall, the link is up, and the search list has a non-local entry with the same
            // DevID and AppID, the page is disabled and returns without refreshing. It is
            // re-enabled only by a later refresh that passes this check.
            if (CMatrixData.matrixData.m_A8Cover.m_MCUVer < 32 && isRecall)
            {
                isRecall = false;
                if (CMatrixData.isConnected())
                {
                    bool isRemoteDevice = false;
                    foreach (var item in SingleTon<PaageLeveI.SeachDevicePage>.GetInstance().m_devInfoList)
                    {
                        if (item.DeviceID == CMatrixData.matrixData.m_A8Cover.DevID &&
                           item.MachineID == CMatrixData.matrixData.m_A8Cover.AppID
                           && !item.IsLocalDevice)
                        {
                            isRemoteDevice = true;
                            break;
                        }
                    }
                    if (isRemoteDevice)
                    {
                        if (!isShowVerWarn)
                        {
                            isShowVerWarn = true;
                            dtInvoke(new updateDo(() =>
                            {
                                // The minimum version in the warning is formatted from two
                                // integers, giving "v2.0".
                                string minVersionText = string.Format("v{0}.{1}", 2, 0);
                                MessageBox.Show(string.Format(LocalizationXamlManager.GetString("VerWarnName"), minVersionText), LocalizationXamlManager.GetString("warningName"));

                                IsEnabled = false;
                                // A worker task clears isShowVerWarn after one second so a later
                                // recall can warn again; that field is written from the worker
                                // thread while the UI thread reads it.
                                Task.Factory.StartNew(() =>
                                {
                                    Thread.Sleep(1000);
                                    isShowVerWarn = false;
                                });
                            }));
                            return;
                        }
                        else
                        {
                            // While a warning is still on screen, a second recall also returns
                            // without refreshing, so the page stays disabled.
                            return;
                        }
                    }
                }
            }
            // Clearing isRecall here means only the first refresh after each recall runs the
            // firmware check.
            isRecall = false;
            IsEnabled = true;
            updateAllSliderMute_fromData();
            savePge.refreshPresetListBox();

            subMatrixPge.updateMatrixPage_fromData();
            // A failure in the FBC switcher refresh is logged and the remaining pages are still
            // refreshed.
            try
            {
                fbcPge.updateWholeFBCMatrixSwitcher_fromData();
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            fbcPge.updateFBCPage_fromData();
            autoMxPge.updateAutoMixerParam_fromData();
            autoMxPge.updateAutoMixerCHSelect_fromData();
            sysPge.updateSystemPage();
            updateAllChannelName();
            savePge.stopAllSprocketRotating();
            updateFBCShowTest(0);
            // The channel-specific parts are redrawn last, for the channel already selected in
            // currentchindex.
            dspChangePge.switchEQControl(currentchindex);
            updateGUI_withChindex(currentchindex);
        }

        public void updateDuckerPage_fromData()
        {
            duckPge.updateDuckerMixer();
            duckPge.updateDuckerParameters_fromData();
        }
        #endregion

        #region 输出和输出通道
        private void mySliderValueChanged(object sender, int newPos, EventArgs e)
        {
            Debug.WriteLine("slide new pos is :  {0}", newPos);
            CSlider sli = sender as CSlider;
            // Stores the new position on the sending slider; the sender must be a CSlider.
            sli.Posvalue = newPos;
        }

        public int tabtnTagToIndex(int tg)
        {
            // Maps a head-tab tag to an index: 0→0, 1→1, 2→0, and 3 or above becomes tag minus 1;
            // e.g. tag 5 gives 4.
            int ind = 0;
            if (tg < 2)
            {
                ind = tg;
            }
            else if (tg == 2)
            {
                ind = 0;
            }
            else
            {
                ind = tg - 1;
            }
            return ind;
        }

        private void initialFaderSlider()
        {
            string tmpStr = null;
            string tmpEdStr = null;
            Cs_Slider tmpslider = null;
            TextBox tmpEd = null;

            // Each slider gets the same scale marks and the gain handler; each matching text box
            // gets the dB input check. Names not found leave their array slot empty.
            for (int i = 0; i < 24; i++)
            {
                tmpStr = string.Format("islider_{0}", i);
                Debug.WriteLine(tmpStr);
                tmpslider = this.FindName(tmpStr) as Cs_Slider;
                if (tmpslider != null)
                {
                    ch_Sliders[i] = tmpslider;
                    tmpslider.MarkStr = " dB, 15,   0,-10,-20,-30,-40,-50,-60,-70,-80";
                    tmpslider.OnKaCs_SliderValueChanged += new Cs_Slider.Cs_SliderValueChanged(chanelSliderValueChanged);
                }
                tmpEdStr = string.Format("ichEd_{0}", i);
                tmpEd = this.FindName(tmpEdStr) as TextBox;
                if (tmpEd != null)
                {
                    ch_TextBox[i] = tmpEd;
                    ch_TextBox[i].TextChanged += new TextChangedEventHandler(DSPPage_TextChanged);
                }

            }
        }

        private void DSPPage_TextChanged(object sender, TextChangedEventArgs e)
        {
            var box = sender as TextBox;
            // The check runs only while the box has focus, so the text written by
            // updateSingleSlider_fromData does not trigger validation.
            if (box.IsFocused)
            {
                LConst.inputCheckValid_dbInput(sender as TextBox);
            }
        }

        //通道上的推子拖动后会触发 通道推子值改变
        private void chanelSliderValueChanged(object sender, int value)
        {
            // The slider value is stored as the raw gain byte first. When connected to a non-local
            // device the gain command is sent and the UI thread sleeps 80 ms, which spaces sends
            // during a drag; otherwise the slider and text are redrawn from the stored value.
            Cs_Slider sli = sender as Cs_Slider;
            try
            {
                int tag = sli.iTag;
                CMatrixData.matrixData.m_A8Cover.setChGain(tag, (byte)value);
                if (CMatrixData.isConnected() && !CMatrixData.matrixData.m_A8Cover.IsLocalDevice)
                {
                    onLineCheckCounter = 0;
                    CMatrixData.matrixData.sendCMD_FaderGain(tag);
                    Thread.Sleep(80);
                }
                else
                {
                    updateSingleSlider_fromData(tag);
                }
            }
            catch (Exception ec)
            {
                // Exceptions are written to the log on a thread-pool thread so the UI thread does
                // not wait for logging.
                ThreadPool.QueueUserWorkItem(new WaitCallback((o) =>
                {
                    LogHelper.WriteLog(ec, "");
                }));
            }
        }

        //鼠标按下  低通道切换到对应页 添加光圈
        private void chanelSliderMouseDown(object sender, EventArgs e)
        {
            Cs_Slider sli = sender as Cs_Slider;
            int tag = sli.iTag;
            Debug.WriteLine(string.Format("chanel mouse down chindex is :  {0}", tag));
            // Pressing a fader selects its channel and switches to head tab 0 or 2 depending on
            // which half it belongs to.
            turnChanel(tag, true);
        }




        //根据chindex 刷新全部界面
        public void updateGUI_withChindex(int chindex)
        {
            // Redraws only the channel DSP page, for the given channel.
            dspChangePge.updateDspPage(chindex);
        }



        //根据data 刷新 全部通道静音
        public void updateAllChanelMute_fromData()
        {
            int i = 0;

            // Covers all 24 channels; updateAllSliderMute_fromData also redraws faders.
            for (i = 0; i < 24; i++)
            {
                updateChannelMute_fromData(i);
            }
        }
        public void updateAllSliderMute_fromData()
        {
            int i = 0;
            for (i = 0; i < 24; i++)
            {
                updateSingleSlider_fromData(i);
                updateChannelMute_fromData(i);
            }
        }

        public bool isSerialModeType { set; get; }
        private bool isCanClick;

        public void onSerialModeTypeChange(bool isModeSerial)
        {
        }

        public void startupScanList(bool sts)
        {
        }

        public void updateSingleChanlMeter(int chindex)
        {
            // Indexes outside 0..23 are ignored; the meter shows the stored signal-meter byte for
            // that channel.
            if (chindex < 0 || chindex >= 24)
            {
                return;
            }
            string meterStr = string.Format("iMeter_{0}", chindex);
            byte metervalue = CMatrixData.matrixData.m_A8Cover.sigMeterLedvalue[chindex];
            CMeter meterObj = this.FindName(meterStr) as CMeter;
            if (meterObj != null)
            {
                meterObj.posvalue = metervalue;
            }
        }
        public void clearAllChanlMeter()
        {
            // The stored signal-meter values are reset first so the redraw shows the meters at
            // their reset values.
            CMatrixData.matrixData.m_A8Cover.resetSigMeter();
            updateAllChanelMeters();
        }

        public void updateAllChanelMeters()
        {
            for (int i = 0; i < 24; i++)
            {
                updateSingleChanlMeter(i);
            }
        }
        private void updateCurrentChanelCompMeter()
        {
            int chindex = currentchindex;
            if (chindex < 0 || chindex >= 24)
            {
                return;
            }


            // The compressor meter value is clamped to at most 16 before it is shown; e.g. a
            // stored 20 is shown as 16.
            byte metervalue = CMatrixData.matrixData.m_A8Cover.compMeterLedvalue[chindex];
            if (metervalue > 16)
                metervalue = 16;
            dspChangePge.updateDynMeter(metervalue);
        }

        public void refreshAllMeters()
        {
            // Only the selected channel's gate and compressor meters are redrawn, followed by all
            // 24 channel meters.
            dspChangePge.updateCurrentChanelExpGateMeter();

            updateCurrentChanelCompMeter();
            updateAllChanelMeters();
        }

        //切换到输入或输出界面
        public void updateSliderCaseLeftoRight(int flag)
        {
            int i = 0;
            // Any nonzero flag selects the second bank, channels 12-23.
            int startIndex = flag == 0 ? 0 : 12;
            for (i = startIndex; i < startIndex + 12; i++)
            {
                updateSingleSlider_fromData(i);
            }
        }

        public void updateSingleSlider_fromData(int chindex)
        {
            // Indexes outside 0..23 are ignored.
            if (chindex < 0 || chindex >= 24)
            {
                return;
            }

            byte sliderVal = CMatrixData.matrixData.m_A8Cover.m_ChanelEdit[chindex].chGain;
            Cs_Slider chSlider = ch_Sliders[chindex];
            chSlider.ValueNum = sliderVal;

            // The raw byte is in half-dB steps from -80 dB: raw 0 gives -80 dB, 160 gives 0 dB and
            // 190 gives 15 dB; 159 is written as "-0.5dB".
            double slidervalue = 0.5 * sliderVal - 80.0;
            string valueStr = string.Format("{0}dB", slidervalue);
            TextBox edView = ch_TextBox[chindex];
            edView.Text = valueStr;
        }
        #endregion

        #region 界面切换
        public int _currentPageindex { set; get; }

        private void headPageTabClick(object sender, RoutedEventArgs e)
        {
            CSwitcher tbtn = sender as CSwitcher;
            // The clicked head button's iTag becomes the current page index before the page is
            // shown.
            _currentPageindex = tbtn.iTag;
            gotoPage(tbtn.iTag);
        }

        public void gotoPage(int pindex)
        {
            // Tabs 0 and 2 both show the channel DSP page for the lower and upper channel banks.
            // Moving between them shifts the selected channel by 12 to keep the same position;
            // e.g. channel 5 on tab 2 becomes 17. turnChanel is then called without re-switching
            // the head tab.
            turnHeadPageWithiTag(pindex);

            if (pindex == 0 || pindex == 2)
            {
                if (currentchindex >= 0 && currentchindex < 12 && pindex == 2)
                {
                    currentchindex = currentchindex + 12;
                }
                else if (currentchindex >= 12 && currentchindex < 24 && pindex == 0)
                {
                    currentchindex = currentchindex - 12;
                }
                turnChanel(currentchindex, false);
            }
            else
            {

            }

            // Forces pending UI work to run so the new page is drawn before the handler returns.
            DispatcherHelper.DoEvents();
        }
        //handle table page 
        private DSpChanelPage dspChangePge;
        private SubMatrixPage subMatrixPge;
        private DuckerPage duckPge;
        private DuckerPageNew duckPgeNew;
        private FBCPage fbcPge;
        private AutoMixerPage autoMxPge;
        public SaveLoadPage savePge;
        private SystemPage sysPge;

        private void initAllTabpages()
        {
            // Each sub-page is created once and reused when tabs change; the channel DSP page is
            // shown first.
            dspChangePge = new DSPpages.DSpChanelPage();
            subMatrixPge = new DSPpages.SubMatrixPage();
            duckPge = new DSPpages.DuckerPage();
            duckPgeNew = new DSPpages.DuckerPageNew();
            fbcPge = new DSPpages.FBCPage();
            autoMxPge = new DSPpages.AutoMixerPage();
            savePge = new DSPpages.SaveLoadPage();
            sysPge = new DSPpages.SystemPage();

            // The sub-pages receive this page as ParentWindow so they can call back into it.
            dspChangePge.ParentWindow = this;
            subMatrixPge.ParentWindow = this;
            duckPge.ParentWindow = this;
            fbcPge.ParentWindow = this;
            autoMxPge.ParentWindow = this;
            savePge.ParentWindow = this;
            sysPge.ParentWindow = this;

            midFrame.Content = dspChangePge;
        }
        public void turnHeadPageWithiTag(int itg)
        {
            // Each switch resets the footer to visible and the frame to 550 high; only tab 3 hides
            // the footer and stretches the frame to the root grid height minus 32. An unknown tag
            // changes only the layout and the head buttons.
            turnHeadTabButton(itg);
            Page tmppage = null;
            footGrid.Visibility = Visibility.Visible;
            midFrame.Height = 550;
            switch (itg)
            {
                case 0:
                    tmppage = dspChangePge;
                    break;
                case 1:
                    tmppage = subMatrixPge;
                    break;
                case 2:
                    tmppage = dspChangePge;
                    break;
                case 3:
                    tmppage = duckPgeNew;
                    footGrid.Visibility = Visibility.Hidden;
                    midFrame.Height = rootGrid.Height - 32;
                    break;
                case 4:
                    tmppage = fbcPge;
                    break;
                case 5:
                    tmppage = autoMxPge;
                    break;
                case 6:
                    tmppage = savePge;
                    break;
                case 7:
                    tmppage = sysPge;
                    break;
            }

            if (tmppage != null)
            {
                midFrame.Content = tmppage;
            }
        }

        private void goToleftScrollEnd_Click(object sender, RoutedEventArgs e)
        {
            // The four scroll handlers swap between a control list and a matrix list on the left
            // or right side by toggling their visibility.
            layoutHrcontrolList.Visibility = Visibility.Hidden;
            MatrixList.Visibility = Visibility.Visible;
            Debug.WriteLine("scroo to end now.....");
        }

        private void EndChannelCheckPageIndex()
        {
            // Pages 0 and 2 show channels, so they are replaced by page 1 before the page is shown
            // again.
            if (this._currentPageindex == 0 || this._currentPageindex == 2)
            {
                this._currentPageindex = 1;
            }
            this.gotoPage(_currentPageindex);
        }


        private void goToleftScrollHome_Click(object sender, RoutedEventArgs e)
        {
            layoutHrcontrolList.Visibility = Visibility.Visible;
            MatrixList.Visibility = Visibility.Hidden;
            Debug.WriteLine("scroo to home now.....");
        }
        private void goToRightScrolEnd_Click(object sender, RoutedEventArgs e)
        {
            rlayoutHrcontrolList.Visibility = Visibility.Hidden;
            rMatrixList.Visibility = Visibility.Visible;
        }
        private void goToRightScrolHome_Click(object sender, RoutedEventArgs e)
        {
            rlayoutHrcontrolList.Visibility = Visibility.Visible;
            rMatrixList.Visibility = Visibility.Hidden;
        }


        private void imute_0_Click(object sender, RoutedEventArgs e)
        {
            // The switch state read in the handler decides the stored value: selected writes 0 and
            // unselected writes 1. updateChannelMute_fromData later shows any nonzero value as
            // selected.
            CSwitcher tmpCS = sender as CSwitcher;
            byte mutevalue = 0;

            if (tmpCS.IsSelected)
            {
                mutevalue = 0;    //non-mute
            }
            else
            {
                mutevalue = 1;    // mute
            }
            int chindex = tmpCS.iTag;
            CMatrixData.matrixData.m_A8Cover.m_ChanelEdit[chindex].chMute = mutevalue;
            // When connected to a non-local device the mute command is sent through
            // SendAction.Echo; otherwise all mute switches are redrawn from data.
            if (CMatrixData.isConnected() && !CMatrixData.matrixData.m_A8Cover.IsLocalDevice)
            {
                onLineCheckCounter = 0;
                SendAction.Echo(() =>
                {
                    CMatrixData.matrixData.sendCMD_ChanelMute();
                }, 3);
            }
            else
            {
                updateAllChanelMute_fromData();
            }

        }

        public void updateChannelMute_fromData(int chindex)
        {
            // The index is used directly on m_ChanelEdit without a range check, so callers pass
            // 0..23.
            byte val = CMatrixData.matrixData.m_A8Cover.m_ChanelEdit[chindex].chMute;
            string nameStr = string.Format("imute_{0}", chindex);
            CSwitcher tmpCs = this.FindName(nameStr) as CSwitcher;
            Debug.WriteLine("update mute " + nameStr);
            if (tmpCs != null)
            {
                tmpCs.IsSelected = val > 0;
            }
        }

        private int getPageIndex()
        {
            // Returns the first selected of the eight head buttons, or 0 when none is selected.
            int ind = 0;
            CSwitcher tmCs = null;
            string tmStr = "";
            for (int i = 0; i < 8; i++)
            {
                tmStr = string.Format("tabHeadBtn_{0}", i);
                tmCs = this.FindName(tmStr) as CSwitcher;
                if (tmCs != null && tmCs.IsSelected)
                {
                    ind = i;
                    break;
                }
            }
            return ind;
        }


        //通道按钮
        private void ichbtn_0_Click(object sender, RoutedEventArgs e)
        {
            // Page 0 is shown first; turnChanel with true then moves to tab 2 if the channel is 12
            // or above.
            CSwitcher btn = sender as CSwitcher;
            int chindex = btn.iTag;
            _currentPageindex = 0;
            gotoPage(_currentPageindex);
            turnChanel(chindex, true);
        }

        public void turnChanel(int chindex, bool mturnHeadTab)
        {
            // lightChanelBtnWithChindex sets currentchindex first, so the panel switch and refresh
            // that follow use the new channel.
            lightChanelBtnWithChindex(chindex, mturnHeadTab);
            dspChangePge.switchPanelWithChannel(chindex);
            turnCopyEdit(chindex);
            Debug.WriteLine("here ..root tab turn cindex is : {0}", chindex);
            updateGUI_withChindex(chindex);
        }

        private void initialButtonRightClick()
        {
            // Despite the name, this wires double-click on each channel button, which opens its
            // name editor, and lost-focus, key, text and double-click handlers on each iedName_n
            // editor. A missing ichbtn_n button would throw here.
            string tmpStr = "";
            CSwitcher btn = null;
            TextBox tb = null;
            string tbStr = "";
            for (int i = 0; i < 24; i++)
            {
                tmpStr = string.Format("ichbtn_{0}", i);
                btn = this.FindName(tmpStr) as CSwitcher;
                btn.MouseDoubleClick += new MouseButtonEventHandler(ichbtn_0_MouseDoubleClick);
                tbStr = string.Format("iedName_{0}", i);
                tb = this.FindName(tbStr) as TextBox;
                if (tb != null)
                {
                    tb.LostFocus += new RoutedEventHandler(tb_LostFocus);
                    tb.KeyDown += new KeyEventHandler(tb_KeyDown);
                    tb.TextChanged += tbch_textChanged;
                    tb.MouseDoubleClick += tb_MouseDoubleClick;
                    // The preview handler blocks cut, copy and paste in the name editors, so names
                    // can only be typed and pass the 16-character check.
                    CommandManager.AddPreviewCanExecuteHandler(tb, HandleCanExecute);

                }

            }
        }

        private void tbch_textChanged(object sender, TextChangedEventArgs e)
        {
            var box = sender as TextBox;
            // The check runs only while the box has focus, so names set from code are not checked.
            if (box.IsFocused)
            {
                LConst.inputCheckValid16(sender as TextBox);
            }
        }

        // remove cutCopyPaste action 
        private void HandleCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Cut ||
              e.Command == ApplicationCommands.Paste ||
              e.Command == ApplicationCommands.Copy)
            {
                // Marking the command handled with CanExecute false disables it for this box.
                e.CanExecute = false;
                e.Handled = true;
            }
        }

        //double clcik call back
        private void tb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var tmpBox = sender as TextBox;
            // A double-click empties the name box and focuses it, ready for a new name.
            tmpBox.Clear();
            tmpBox.Focus();
        }

        private void tb_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tBox = sender as TextBox;

            // The editor's Tag holds its channel index. Only Enter commits: the trimmed text is
            // stored, sent to the device, and shown on the channel button, which takes the
            // editor's place.
            int chindex = short.Parse((sender as TextBox).Tag.ToString());
            string nameStr = "";
            CSwitcher nodeBtn = null;
            nameStr = string.Format("ichbtn_{0}", chindex);
            nodeBtn = this.FindName(nameStr) as CSwitcher;
            if (e.Key == Key.Return)
            {
                string newStr = tBox.Text.Trim();
                CMatrixData.matrixData.m_A8Cover.setNameOfChannel(chindex, newStr);
                onLineCheckCounter = 0;
                SendAction.Echo(() =>
                {
                    CMatrixData.matrixData.sendCMD_ChangeChName(chindex);
                }, 3);
                tBox.Visibility = Visibility.Hidden;
                if (nodeBtn != null)
                {
                    nodeBtn.Visibility = Visibility.Visible;
                    LimitedStrProperty.SetStringContent(nodeBtn, newStr);
                }
            }
        }

        private void tb_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tBox = sender as TextBox;
            // Leaving the editor hides it and shows the button again without storing the typed
            // text, so a name is kept only if Enter was pressed first.
            tBox.Visibility = Visibility.Hidden;
            // chindex
            int chindex = short.Parse(tBox.Tag.ToString());
            string nameStr = "";
            CSwitcher nodeBtn = null;
            nameStr = string.Format("ichbtn_{0}", chindex);
            nodeBtn = this.FindName(nameStr) as CSwitcher;
            if (nodeBtn != null)
            {
                nodeBtn.Visibility = Visibility.Visible;
            }
        }



        public void turnCopyEdit(int chindex)
        {
            // Upper-bank channels map to their lower-bank position; e.g. 15 gives 3, and that
            // position is passed to defaultChName.
            int pindex = chindex;   //copy index
            if (chindex >= 12)
            {
                pindex = Math.Abs(chindex - 12);
            }
            string newChName = CUlitity.defaultChName(pindex);
        }

        //chindex from channel click callback
        private void lightChanelBtnWithChindex(int chindex, bool mturnHeadTab)
        {
            // All 24 channel buttons are cleared before the chosen one is selected, so exactly
            // that one stays lit; a missing button would throw in the loop.
            currentchindex = chindex;
            string nameStr = "";
            CSwitcher nodeBtn = null;
            for (int i = 0; i < 24; i++)
            {
                nameStr = string.Format("ichbtn_{0}", i);
                nodeBtn = this.FindName(nameStr) as CSwitcher;
                nodeBtn.IsSelected = false;
            }
            nameStr = string.Format("ichbtn_{0}", chindex);
            nodeBtn = this.FindName(nameStr) as CSwitcher;
            if (nodeBtn != null)
            {
                if (!nodeBtn.IsSelected)
                {
                    nodeBtn.IsSelected = true;
                }
            }
            if (mturnHeadTab)
            {
                if (chindex >= 12)
                {
                    turnHeadPageWithiTag(2);   //区分输入或者输出
                }
                else
                {
                    turnHeadPageWithiTag(0);
                }
            }
        }

        #endregion

        #region public or other interface




        public void refreshFirstPage()
        {
            // Redraws every fader, text box and mute switch from the stored data.
            updateAllSliderMute_fromData();
        }

        public void LoadData()
        {
            // When connected, the ACK timer is paused while procesRecallAckComStatus runs and
            // restarted afterwards; when offline, the pages are redrawn from local data. The page
            // size is then set to 1060 by 928.
            showDeviInfo();

            if (CMatrixData.isConnected())
            {
                ackTimer.Stop();
                onLineCheckCounter = 0;
                CMatrixData.matrixData.procesRecallAckComStatus();
                recallReturn = false;
                ackTimer.Start();
            }
            else
            {
                refreshAllpages();
            }
            Width = 1060;
            Height = 928;
        }



        public void prepareForParalConnect()
        {
            // Stops the ACK timer and leaves serial mode, which also lets messages 12 and 89
            // update the active-mode name.
            ackTimer.Stop();
            isSerialModeType = false;
        }
        public void afterParalConnect()
        {
            showDeviInfo();
            Debug.WriteLine("sendcmd recall current scence...");

            LoadData();
        }

        private void turnHeadTabButton(int tindex)
        {
            CSwitcher btn = null;
            string nameStr = "";
            // All eight head buttons are cleared and then the requested one is selected; an index
            // with no button leaves none selected.
            for (int i = 0; i < 8; i++)
            {
                nameStr = string.Format("tabHeadBtn_{0}", i);
                btn = this.FindName(nameStr) as CSwitcher;
                if (btn != null)
                {
                    btn.IsSelected = false;
                }
            }
            nameStr = string.Format("tabHeadBtn_{0}", tindex);
            btn = this.FindName(nameStr) as CSwitcher;
            if (btn != null)
            {
                btn.IsSelected = true;
            }
        }

        public int devindex()
        {
            return 0;
        }
        #endregion

        private void CSwitcher_Click(object sender, RoutedEventArgs e)
        {
        }

        public void updateFBCShowTest(int nextpos)
        {
        }

        /// <summary>
        /// reset preset load or export timer check 
        /// </summary>
        /// <param name="isSet"> yes or nor start timer for cb</param>
        public void resetLoadtimerStatus(bool isSet)
        {
            // The retry counter is reset in both branches. false ends a load or export and stops
            // resending; true turns resending on and starts the 18-second timer from zero.
            repeatCount = 0;  //初始化重发次数
            if (!isSet)  //完成回调
            {
                loadMemoryTimer.Stop();
                CMatrixData.matrixData.isNeedRepeatSendMemoryPackage = false;
            }
            else  //开始启动定时器 并且启动重发
            {
                CMatrixData.matrixData.isNeedRepeatSendMemoryPackage = true;
                loadMemoryTimer.Start();
            }
        }
        //读本地文件到界面
        public void loadMemory_fromLocal()
        {
            // A connected load starts the progress knob, pauses ACK, notifies the main window,
            // starts the retry timer, and sends package 0; the following packages continue through
            // message 106. Cancelling the dialog clears the save/load page's loading flag.
            CMatrixData.matrixData.tempIndex = -1;
            Debug.WriteLine("load memory from local");

            openDlg.InitialDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            openDlg.Filter = CDefine.FILE_MEMORY_Filter;
            openDlg.CheckFileExists = true;
            if (openDlg.ShowDialog() == true)
            {
                string strFile = openDlg.FileName;
                if (readMemoryFileFromLocal(strFile))
                {
                    
                    if (CMatrixData.isConnected())
                    {
                        savePge.beginExportRateKnob();
                        ackTimer.Stop();
                        onLineCheckCounter = 0;
                        byte[] tmpdata = new byte[1];
                        CMDSender.sendMSG_noteto_MainWindow(tmpdata, LConst.PCMD_NotifACKStatus); //start filed of loading rates knob
                        resetLoadtimerStatus(true);
                        CMatrixData.matrixData.sendCMD_ImportLocalMemoryDataToDevice(0);
                    }
                    else
                    {
                        // Offline, the first 4113 bytes of the file are read as the current scene,
                        // and the pages are redrawn before the preset names are copied.
                        byte[] cuarry = new byte[4113];
                        Array.Copy(CMatrixData.matrixData.m_meoryRead, 0, cuarry, 0, 4113);
                        IPProces.printAryByte("--------------", cuarry);
                        CMatrixData.matrixData.m_A8Cover.iRead_CurrentScene_FromLocalFile(cuarry, false, true);

                        refreshAllpages();

                        for (int i = 1; i < 25; i++)
                        {
                            // Presets 1 to 24 follow in 4113-byte blocks, each with a 20-byte name
                            // at offset 12 of its block; e.g. preset 1's name is bytes 4125 to
                            // 4144. With the exact 102825-byte file, preset 24's name ends at byte
                            // 98736.
                            int startindex = 12 + i * 4113;
                            byte[] cm = new byte[20];
                            for (int j = 0; j < 20; j++)
                            {
                                cm[j] = CMatrixData.matrixData.m_meoryRead[startindex++];
                            }
                            CMatrixData.matrixData.m_A8Cover.m_presetName[i] = cm;
                        }
                        savePge.refreshPresetListBox();
                    }
                }
                
            }
            else
            {
                if (savePge != null)
                {
                    savePge.isLoadingMemory = false;
                }
            }
        }

        public bool readMemoryFileFromLocal(string filepath)
        {
            bool isNeedSend = false;
            // Only a file of exactly 102825 bytes (25 blocks of 4113) is loaded; clearMemoryRead
            // has already been called for any non-empty file, including one of the wrong length,
            // before the check.
            int flen = (int)IOBinaryOperation.fileLength(filepath);
            Debug.WriteLine("read file length is : {0}", flen);
            if (flen > 0)
            {
                CMatrixData.matrixData.clearMemoryRead();
                if (File.Exists(filepath))
                {
                    if (flen == 102825)
                    {
                        CMatrixData.matrixData.m_meoryRead = IOBinaryOperation.readBinaryFile(filepath, flen);
                        isNeedSend = true;
                    }
                }
            }
            return isNeedSend;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void edChanelDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TextBox tBox = sender as TextBox;
            // Double-clicking a gain box empties it, makes it writable with a white background,
            // and focuses it; ichEd_0_LostFocus and ichEd_0_KeyDown set it back to read-only and
            // grey.
            tBox.Clear();
            tBox.IsReadOnly = false;
            tBox.Background = Brushes.White;
            tBox.Focus();
        }

        public void popupPwdWindow()
        {
            Debug.WriteLine("ready popup lock window,check the password lock flag is :{0}", CMatrixData.matrixData.m_A8Cover.lockFlag);
            // Only lockFlag 1 locks: the main window is disabled and the unlock window is shown if
            // this page is loaded. If the page is not loaded, the main window is still disabled.
            if (CMatrixData.matrixData.m_A8Cover.lockFlag == 1)
            {
                if (_parentMainWin != null)
                {
                    _parentMainWin.IsEnabled = false;
                }
                if (IsLoaded)
                {
                    unlockW.Show();
                }
            }
        }

        private void btnCloseWindow_click(object sender, RoutedEventArgs e)
        {
        }
        #region update new module 
        private DeviceScaner devScan;
        private System.Timers.Timer clickTimer;
        private const int ElapsTime = 3000;
        private NetCilent[] verifyClient;
        private int modTagCounter;

        //add one scanned IP to add module list
        public void AddNewModuleFromRouterList(string strIP, string mname)
        {

            // A blank IP is ignored; otherwise the IP must be in the scanner's list, and that list
            // entry is passed to AddNewModule.
            if (strIP.Trim().Length < 1)
                return;
            if (devScan.indexOfScanedIP(strIP) >= 0)
            {
                Debug.WriteLine("add to new modeule from ....." + strIP);
                int tindex = devScan.indexOfScanedIP(strIP);
                AddNewModule(devScan.scanedIpList[tindex], mname);
            }
        }


        public void initialCanClickTimer()
        {
            if (clickTimer == null)
            {
                // The 3.5-second System.Timers.Timer is created once and repeats; its Elapsed
                // handler runs on a thread-pool thread, not the UI thread.
                clickTimer = new System.Timers.Timer(3500);
                clickTimer.Elapsed += clickTimer_elapsed;
            }
            clickTimer.AutoReset = true;
            clickTimer.Enabled = true;
            clickTimer.Start();
        }

        //在一定时间内 不允许双击
        private void clickTimer_elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Each elapse sets isCanClick to true again; this handler never clears it.
            isCanClick = true;
        }

        //设置最上面的modeinfo
        public void setActiveModeName(string strName)
        {
        }

        public void AddNewModule(RouterInfo rpif, string modName = null)
        {
        }

        private void onDevModel_Click(object sender, RoutedEventArgs e)
        {
        }

        private void module_MouseRightButonDown(object sender, MouseButtonEventArgs e)
        {
        }

        //修改设备名字
        private void changeDeviceNameItem_Click(object sender, RoutedEventArgs e)
        {
            // The name dialog is modal; onsubmitNewDevname receives the entered name and passes it
            // to sendstrDevname.
            CNewDeveName tmpnewDevName = new CNewDeveName();
            tmpnewDevName.onsubmitNewDeviceChangedEvent += new CNewDeveName.submitNewDeviceChanged(onsubmitNewDevname);
            tmpnewDevName.ShowDialog();
        }

        private void onsubmitNewDevname(object sender)
        {
            CNewDeveName chFrom = sender as CNewDeveName;
            if (chFrom != null)
            {
                string stDevName = chFrom.getInputName();
                sendstrDevname(stDevName);
            }
        }

        public void sendstrDevname(string strDevName)
        {
            // The name is converted to at most 16 bytes, the stored 16-byte name is zeroed, and
            // the converted bytes are copied over its start, so a shorter name leaves zeros after
            // it.
            byte[] pdata = UtilCover.StringToBytes(strDevName, 16);
            Array.Clear(CMatrixData.matrixData.m_A8Cover.m_DeviceName, 0, 16);

            Array.Copy(pdata, CMatrixData.matrixData.m_A8Cover.m_DeviceName, pdata.Length);
            SendAction.Echo(() =>
            {
                CMatrixData.matrixData.sendCMD_submitToChangeDevName();
            }, 3);
        }

        private void onScanChanged(object sender, RouterInfo rpinfo, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                Debug.WriteLine("udp scan receive......." + rpinfo.RouterAddr);

            }));
        }

        public void startScanUpdate()
        {
            // Disables the root grid for the scan and clears the verified IP list and module
            // counter; stopScanUpdate re-enables it.
            rootGrid.IsEnabled = false;
            verifyIPList.Clear();
            modTagCounter = 0;
        }


        private void onScanStop(object sender, EventArgs e)
        {

        }

        public delegate void updateDo();

        public void dtInvoke(updateDo fdo)
        {
            // The delegate is queued at Normal priority and this method returns at once, so
            // callers on other threads can use it to touch UI elements.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                fdo.Invoke();
            }));
        }

        public void setVerifyClientConnect(int index)
        {
            // A missing client for this slot is created and hooked to the receive and connect
            // handlers; an existing connected one is disconnected first. It connects on port 5000
            // only when the scanned IP is longer than one character and in the same subnet as the
            // local address.
            if (verifyClient[index] == null)
            {
                verifyClient[index] = new NetCilent();
                verifyClient[index].ReceiveByteEvent += new Cilent.onByteReceive(onVerifyReceiveByte);
                verifyClient[index].onConnectedEvent += new Cilent.onConnected(onVerifyConnected);
            }
            else
            {
                if (verifyClient[index].isConnected())
                {
                    verifyClient[index].disConnect();
                }
            }

            if (index >= 0 && index < devScan.scanedIpList.Count)
            {
                string ip = devScan.scanedIpList[index].RouterAddr;
                Debug.WriteLine(">>> verify ip is :..." + ip);
                try
                {
                    string localip = CDefine.LocalAddress;
                    if (ip.Length > 1 && IPProces.isInSameSubnet(ip, localip))
                    {
                        verifyClient[index].connectPort = 5000;
                        verifyClient[index].connect(ip);
                    }
                }
                catch (SocketException)
                {
                    // A socket error disconnects the client if it still reports a connection; any
                    // other error is only logged.
                    if (verifyClient[index] != null && verifyClient[index].isConnected())
                    {
                        verifyClient[index].disConnect();
                    }
                }  
                catch(Exception e)
                {
                    Debug.WriteLine("\n");
                    Debug.WriteLine(e.ToString());
                    Debug.WriteLine("\n verfiscoket  connect failure with index tag {0}", index);
                }

            }
        }

        //one of  verifySockets connected 

        private void onVerifyConnected(String conIP, EventArgs e)
        {
            // The connected IP is mapped back to its scan slot; an IP not in the scan list is
            // ignored, otherwise the scan-device-ID command goes out on that slot's socket.
            int index = devScan.indexOfScanedIP(conIP);
            if (index < 0)
                return;
            if (verifyClient[index] != null && verifyClient[index].isConnected())
            {
                Debug.WriteLine("will send by verifysocket with ip: " + conIP);
                CMDSender.sendCMD_scanDevicesID(verifyClient[index]);
            }
        }


        private void sendCMD_ReadMatrixDevInfo(Cilent mcilent)
        {
            // Sends a read-devices command on the given client with a fresh DeviceProvision.
            DeviceProvision deviceProvision = new DeviceProvision();
            CMDSender.sendCMD_readDevices(mcilent, deviceProvision);
        }
        public void closeAllVerifySockets()
        {
            // Disconnects only the shared NetCilent, and only while CMatrixData reports a
            // connection; the per-IP verify clients are left as they are.
            if (NetCilent.netCilent != null && CMatrixData.isConnected())
            {
                NetCilent.netCilent.disConnect();
            }
        }

        //网络包格式规划
        /*
         *8字节包头，16字节选用为设备名字，剩余16字节为IP地址
          *不使用到的16字节都要放置00
         */
        private void verfiConvertData(string conIP, List<byte> Package)
        {
            // A frame is accepted only with exactly 40 bytes, 0xFFFF in bytes 5-6 and the value 6
            // in bytes 11-12, from a scanned IP not yet verified. The IP is recorded before
            // resultState is checked, so a frame with any other result still blocks that IP for
            // the rest of the scan.
            int packageLength = Package[5] * 256 + Package[6];
            int resultState = Package[9] * 256 + Package[10];
            int devAPPID = Package[11] * 256 + Package[12];
            if (Package.Count == 40 && packageLength == 0xFFFF && devAPPID == 6)
            {
                if (devScan.indexOfScanedIP(conIP) >= 0)
                {
                    if (verifyIPList.FindIndex(r => r.Equals(conIP)) < 0)
                    {
                        verifyIPList.Add(conIP);
                        if (resultState == 3)//注意不要丢失一串的最后一个0
                        {
                        // With resultState 3, bytes 15-30 are the device name, bytes 13-14 the
                        // device ID (high byte first) and the dotted IP string gives the four
                        // address bytes.
                        byte[] modelname = new byte[16];
                        int tagstart = 15;
                        Array.Clear(modelname, 0, 16);
                        for (int i = 0; i < 16; i++)
                        {
                            modelname[i] = Package[tagstart++];
                        }

                        IPProces.printAryByte("\nverify devicename byte: ", modelname);
                        string devName = UtilCover.BytesToString(modelname, 16, true);
                            string[] iparray = conIP.Split('.');
                            byte[] pIP = new byte[]
                        {
                            byte.Parse(iparray[0]),
                            byte.Parse(iparray[1]),
                            byte.Parse(iparray[2]),
                            byte.Parse(iparray[3]),
                        };

                            verifyDevinfo.devProv.strDevName = devName;
                            verifyDevinfo.devProv.pIP = pIP;
                            verifyDevinfo.devProv.pMachineID = verifyDevinfo.AppID = (ushort)devAPPID;
                            verifyDevinfo.devProv.pDeviceID = verifyDevinfo.DeviceID = (ushort)(Package[13] * 256 + Package[14]);

                            Debug.WriteLine(verifyDevinfo.getDevInfo());

                            // UI work is queued to the dispatcher because this runs on a socket
                            // receive thread: the search indicator is hidden, the module is added,
                            // and that IP's verify client is disconnected.
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                            {
                                setSearchIndicator(false);
                                AddNewModuleFromRouterList(conIP, devName);
                                int index = devScan.indexOfScanedIP(conIP);
                                verifyClient[index].disConnect();
                            }));
                        }

                       
                    }
                }

            }


        }




        //verify client all received data methods
        private void verifyReadByte(string strIP, byte ch)
        {
            // The first three bytes must be 0x01, 0x20 and 0x03 in order; a wrong byte at any of
            // those positions clears the buffer and is dropped, so assembly restarts at the next
            // 0x01.
            if (m_recCmd.Count() == 0 && ch != 1)//0x01  1
            {
                m_recCmd.Clear();
                return;
            }
            if (m_recCmd.Count() == 1 && ch != 32)//' '
            {
                m_recCmd.Clear();
                return;
            }
            if (m_recCmd.Count() == 2 && ch != 3)//0x03
            {
                m_recCmd.Clear();
                return;
            }

            m_recCmd.Add(ch);
            // From the sixth byte on, bytes 3 and 4 give the whole frame length, high byte first.
            // The frame is passed on only when exactly that many bytes are held and the last one
            // is 0x40; e.g. 0x00 0x28 means a 40-byte frame. A frame past its length, or one
            // whose length is below six, is dropped.
            if (m_recCmd.Count() > 5)
            {

                int packlen = m_recCmd[3] * 256 + m_recCmd[4];
                if (m_recCmd.Count() == packlen && m_recCmd[packlen - 1] == 0x40)  //match suffix 
                {
                    verfiConvertData(strIP, m_recCmd);
                    m_recCmd.Clear();
                }
                if (m_recCmd.Count() > packlen)
                {
                    m_recCmd.Clear();
                }
            }
        }

        //onReceiveByte callback
        private void onVerifyReceiveByte(string conIP, byte[] m_rData, int dlen, EventArgs e)
        {
            Debug.WriteLine("verify socket recevie with IP" + conIP);

            // Each verify socket calls this on its own receive thread; the shared buffer takes
            // one socket's bytes at a time.
            lock (m_recCmd)
            {
                for (int i = 0; i < dlen; i++)
                {
                    verifyReadByte(conIP, m_rData[i]);
                }
            }
            // After the bytes are processed, the received chunk is also logged as a dash-separated
            // hex string.
            string msg = BitConverter.ToString(m_rData, 0, dlen);
            Debug.WriteLine("very receive byte on recevie func.... " + msg);
        }


        //after scan use this clien  to send a singal to check this ip 
        public void stopScanUpdate()
        {
            // One verify client is allocated for each scanned IP and each connection is started in
            // turn with a 500 ms pause on the calling thread; e.g. four scanned IPs block for
            // about two seconds.
            rootGrid.IsEnabled = true;
            IsEnabled = true;
            int tlist_Cout = devScan.scanedIpList.Count;
            verifyClient = new NetCilent[tlist_Cout];
            for (int i = 0; i < tlist_Cout; i++)
            {
                setVerifyClientConnect(i);
                Thread.Sleep(500);
            }
        }

        private void onScanBegin(object sender, EventArgs e)
        {
            dtInvoke(new updateDo(startScanUpdate));
        }
        #endregion


        private SearchLed schIndicator;
        public void addSchLed()
        {
            // The indicator is created lazily; setSearchIndicator needs addSchLed to have run
            // first, since it uses schIndicator directly.
            if (schIndicator == null)
            {
                schIndicator = new SearchLed();
            }
            schIndicator.Margin = new Thickness(2, 200, 2, 2);
        }

        public void setSearchIndicator(bool sts)
        {
            // Showing starts the animation with a 200 top margin; hiding stops it and moves it
            // back to a zero top margin.
            if (sts)
            {
                schIndicator.Visibility = Visibility.Visible;
                schIndicator.startSearch();
                schIndicator.Margin = new Thickness(2, 200, 2, 2);
            }
            else
            {
                schIndicator.Visibility = Visibility.Hidden;
                schIndicator.stopSearch();
                schIndicator.Margin = new Thickness(2, 0, 2, 2);
            }
        }
        public void stopScan()
        {
            // The shared client is disconnected only while connected; currentIPIndex returns to 0
            // from its initial -1.
            if (CMatrixData.isConnected())
                NetCilent.netCilent.disConnect();
            currentIPIndex = 0;
        }


        private void SearchDevices_mouseDown(object sender, MouseButtonEventArgs e)
        {

        }



        private void leftRefresh_click()
        {
            // Scanning is stopped and the indicator created before the page is disabled and the
            // indicator shown; the scanner starts only if it loaded without failure.
            stopScan();       //stop scan cilent  send
            addSchLed();
            this.IsEnabled = false;
            setSearchIndicator(true);
            if (!devScan.isLoadedFailure)
            {
                devScan.startScan();
            }
        }

        public int currentIPIndex = -1;

        private void ichbtn_0_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var tmpbtn = sender as CSwitcher;
            // The channel button's iTag picks its iedName_n editor, which replaces the button, is
            // emptied and focused; a channel without an editor does nothing.
            int chindex = tmpbtn.iTag;
            TextBox tb = null;
            string tbStr = "";

            tbStr = string.Format("iedName_{0}", chindex);
            tb = this.FindName(tbStr) as TextBox;
            if (tb != null)
            {
                tb.Visibility = Visibility.Visible;
                tmpbtn.Visibility = Visibility.Hidden;
                tb.Clear();
                tb.Focus();
            }

        }

        private void ichEd_0_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;

            string tstName = tb.Name.Trim();
            // The box name is "ichEd_" followed by the channel, so the text after the first six
            // characters is the index; e.g. "ichEd_17" gives 17. Leaving the box redraws its text
            // from stored data, which discards anything not confirmed with Enter.
            int chindex = int.Parse(tstName.Substring(6));
            updateSingleSlider_fromData(chindex);

            tb.Background = Brushes.Gray;
            onLineCheckCounter = 0;
            tb.IsReadOnly = true;
        }
        //min normal and max 
        public const double MinInput = -80.0;
        /// <summary>
        /// Gain entries are clamped to -80..15 dB, the same span the faders show.
        /// </summary>
        public const double MaxInput = 15.0;

        //检查输入的音量 否在 （-80,15） 返回符合条件的值 否则返回边界值
        public static double checkAvalibleInput(double tmp, double MinInput, double MaxInput)
        {
            // Clamps to the given range, then rounds to a whole or half step with input2Value;
            // e.g. 20 becomes 15, -100 becomes -80 and 2.7 becomes 3.0.
            double newtmp = 0;
            if (tmp < MinInput)
            {
                newtmp = MinInput;
            }
            else if (tmp > MaxInput)
            {
                newtmp = MaxInput;
            }
            else
            {
                newtmp = tmp;
            }

            newtmp = input2Value(newtmp);

            return newtmp;
        }
        /// <summary>
        /// 根据输入的double 值 即界面需要显示的结果
        /// 转换成可用的 double 值 不影响实际效果
        /// 四舍五入   十分位小于5的 归0
        /// 十分位大于5的 个位数加1 十分位归0
        /// 十分位等于5的 保留 .5
        /// </summary>
        /// <param name="mv"></param>
        /// <returns></returns>
        public static double input2Value(double mv)
        {

            // Works on the magnitude rounded to one decimal and restores the sign at the end.
            // Example: 2.7 has tenths 7, so it becomes 3.0; 2.4 becomes 2.0; -12.5 keeps its .5
            // and stays -12.5.
            int tm = 0;
            var isNegative = (mv < 0);
            var tvar = Math.Abs(Math.Round(mv, 1));
            int t = 0;
            double reslt = 0;


            // t is the tenths digit, read by subtracting the whole part times ten from the value
            // times ten; e.g. 2.7 gives 27 minus 20, which is 7.
            t = (int)((tvar * 10) - (int)(tvar) * 10);

            if (t >= 0 && t < 5)
            {
                tm = 0;
                t = 0;
            }
            else if (t > 5 && t <= 9)
            {
                tm = 1;
                t = 0;
            }
            else
            {
                tm = 0;
                t = 5;
            }

            reslt = ((int)(tvar) * 10 + tm * 10 + t) / 10.0;

            if (isNegative)
            {
                reslt *= -1;
            }
            return reslt;
        }
        //通道音量双击的回调函数
        private void ichEd_0_KeyDown(object sender, KeyEventArgs e)
        {
            // On Enter the text is parsed, limited and rounded, then turned into the half-dB gain
            // byte; e.g. 2.5 dB gives (2.5 + 80) × 2 = 165 and -12.5 gives 135. Text that does not
            // parse changes nothing, but the box is still set read-only.
            if (e.Key == Key.Return)
            {
                TextBox tb = sender as TextBox;
                tb.Background = Brushes.Gray;
                string tStr = tb.Name.Trim();
                int chindex = int.Parse(tStr.Substring(6));
                double gainvalue = 0.0;
                string stmV = tb.Text.Trim();
                if (double.TryParse(stmV, out gainvalue))
                {
                    gainvalue = checkAvalibleInput(gainvalue, MinInput, MaxInput);
                    int tindex = (int)((gainvalue + 80.0) * 2);
                    // The box shows the limited and rounded value, and updateSingleSlider_fromData
                    // then rewrites it with the "dB" suffix from the stored byte.
                    tb.Text = gainvalue.ToString();
                    CMatrixData.matrixData.m_A8Cover.setChGain(chindex, (byte)tindex);
                    updateSingleSlider_fromData(chindex);
                    //发送数据
                    onLineCheckCounter = 0;
                    SendAction.Echo(() =>
                    {
                        CMatrixData.matrixData.sendCMD_FaderGain(chindex);
                    }, 3);
                }
                tb.IsReadOnly = true;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Marks the page active so gated refreshes run, tells the main window to trigger its
            // ACK loop, clears HasRecall, requests the current scene, and starts the ACK timer.
            pageActive = true;
            CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_AckLoopTrigger, 0);
            HasRecall = false;
            CMatrixData.matrixData.sendCMD_recallCurrence(false);
            ackTimer.Start();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Marks the page inactive and stops the ACK timer, so gated message refreshes are
            // skipped until the page loads again.
            pageActive = false;
            ackTimer.Stop();
        }

        /// <summary>
        /// 按键检测
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ichbtn_0_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

    }
}
