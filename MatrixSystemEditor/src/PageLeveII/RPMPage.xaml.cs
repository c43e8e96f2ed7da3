/*
 * Edits the settings of one RPM unit, which are held in CMatrixData.matrixData.m_RPMCover. These
 * cover volumes, priority, chime time, device name, zone names, per-zone device assignments and a
 * four-character lock password. Combo boxes, text boxes and zone controls write straight into that
 * shared model, and updateRPMSenceFromData pushes the model back into the controls. A load, save
 * or default request clears the recall flags, shows the spinner and sends a command;
 * WindowMsg_recevierWndProc then collects the zone and name replies until RefreshPage can redraw
 * the page. Two timers run alongside: a 2-second one refreshes the connection LED and sends an ACK
 * while the page is active, and a 6-second dispatcher timer sends an RPM ACK.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System.Diagnostics;

using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MatrixSystemEditor.common;
using MatrixSystemEditor.Controls;
using Lib.Controls;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
namespace MatrixSystemEditor.PageLeveII
{
    /// <summary>
    /// RPMPage.xaml 的交互逻辑
    /// </summary>
    public partial class RPMPage : Page
    {
        /// <summary>
        /// Reset to 0 whenever a message for this page arrives; this page only writes it.
        /// </summary>
        public int ackStatus = 0;
        public NewDeviceModule newDeviceModule;
        /// <summary>
        /// Labels for the chime-time combo box. The selected index is the value stored in
        /// m_chimeTime.
        /// </summary>
        string[] ChimeTimeData = new string[120];
        /// <summary>
        /// Number of device columns shown in the zone row: forced to 1 in TCP mode, otherwise the
        /// count returned by CheckA8Count.
        /// </summary>
        private int currentMaxDevice = 0;
        /// <summary>
        /// Filled by CheckA8Count with four-digit hex device IDs, index-aligned with
        /// currentDeviceNameList, and passed to the zone row together with currentMaxDevice.
        /// </summary>
        string[] currentDeviceIDList = new string[60];
        string[] currentDeviceNameList = new string[60];
        /// <summary>
        /// Mirrors the model's lockflag as last applied by UpdateLock. It decides whether the
        /// password boxes are checked to unlock or used to set a new lock.
        /// </summary>
        bool islock = false; //密码锁开关
        string[] PriorityData = new string[16];
        /// <summary>
        /// Ticks every 6 seconds (set in InitTimer) and sends an RPM ACK. It is started by
        /// StartRecall and RefreshPage, and stopped by EndRecall, on unload and before a local file
        /// load.
        /// </summary>
        DispatcherTimer recallListenTimer = new DispatcherTimer();
        /// <summary>
        /// isRecall1, isRecall2 and isRecall3 record which of the ZoneSetting, Name and
        /// ZoneSetting2 replies have arrived since the last recall, save or default request. The
        /// message handler redraws the page once the needed set is complete.
        /// </summary>
        bool isRecall1 = false;
        bool isRecall2 = false;
        bool isRecall3 = false;
        public RPMPage()
        {
            InitializeComponent();
            InitUI();

            initialMSGWindow();
            InitTimer();
            // The 6-second ACK timer stays off until StartRecall or RefreshPage starts it.
            recallListenTimer.Stop();
            showConLed();

            #region [900005-CE1545(146)][5.linkwitzrileyNew] Save and Recall BUG fixed.
            // Fires every 2000 ms on a thread-pool thread. It is started by Window_Loaded or
            // PageLoad and stopped in Page_Unloaded.
            if (ledTimer == null) ledTimer = new System.Timers.Timer(2000);
            ledTimer.Elapsed += new System.Timers.ElapsedEventHandler(ledTimer_Tick);
            ledTimer.Stop();
            #endregion

            #region [900005-CE1545(119)][5.ScreenSaver] After 15S device freeze.
            // Unloading ends any pending recall, so its timer and spinner do not outlive the page.
            this.Unloaded += RPMPage_Unloaded;
            #endregion
        }

        #region [900005-CE1545(146)][5.linkwitzrileyNew] Save and Recall BUG fixed.


        private System.Timers.Timer ledTimer;

        /// <summary>
        /// Runs off the UI thread, so its work is marshalled through the Dispatcher. It does
        /// nothing while OXLoadSaveOffLine is set.
        /// </summary>
        private void ledTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!CMatrixData.OXLoadSaveOffLine)
            {
                this.Dispatcher.InvokeAsync(delegate ()
                {
                    showConLed();
                    // Blocks the UI thread for 80 ms between the LED request and the ACK.
                    System.Threading.Thread.Sleep(80);
                    CMatrixData.matrixData.sendCMD_ACK();
                });
            }
        }
        #endregion

        #region MSG_WINDOW
        CommLibrary.MessageReceiver m_MsgRecver;
        /// <summary>
        /// Handles window messages delivered to the RPMGUIClass receiver. The lParam points to a
        /// COPYDATASTRUCT that is copied into a managed struct, and its preWph field names the
        /// command whose data arrived. Each zone or name reply sets its flag; when the set is
        /// complete, the queued SendAction is stopped and the page is redrawn from the model.
        /// </summary>
        private void WindowMsg_recevierWndProc(object sender, CommLibrary.MessageEventArgs e)
        {
            if (e.Message == MatrixCMD.RPMGUIClass)
            {
                ackStatus = 0;
                CommLibrary.COPYDATASTRUCT cds;
                cds = new CommLibrary.COPYDATASTRUCT();
                Type t = cds.GetType();
                cds = (CommLibrary.COPYDATASTRUCT)Marshal.PtrToStructure(e.lParam, t);
                switch (cds.preWph)
                {
                    case MatrixCMD.F_RPM200_ZoneSetting:
                        {
                            System.Diagnostics.Debug.WriteLine("receive F_RPM200_ZoneSetting");

                            isRecall1 = true;
                            break;
                        }
                    case MatrixCMD.F_RPM200_ZoneSetting2:
                        {
                            System.Diagnostics.Debug.WriteLine("receive F_RPM200_ZoneSetting2");

                            isRecall3 = true;
                            break;
                        }
                    case MatrixCMD.F_RPM200_Name:
                        {
                            System.Diagnostics.Debug.WriteLine("receive F_RPM200_Name now.....................");

                            // A name reply also reapplies the lock state, so the lock button and
                            // grid follow the model's lockflag before the full refresh.
                            isRecall2 = true;
                            UpdateLock();
                            break;
                        }
                    // These three commands redraw the page as soon as any one of them arrives,
                    // without waiting for the recall flags.
                    case 89:
                    case 96:
                    case 97:
                        {
                            System.Diagnostics.Debug.WriteLine("F_GetPresetList receive now.....................");
                            RefreshPage();
                            break;
                        }
                   
                    default:
                        break;
                }

                // The LED is refreshed on every message for this page, whatever the command.
                showConLed();
                if(isRecall1&&isRecall2)
                {
                    // The second zone reply is needed only for larger zone counts. The zone count
                    // is m_maxZoneSetting + 1, so a stored 31 (32 zones) redraws after ZoneSetting
                    // and Name alone, while a stored 40 (41 zones) also waits for ZoneSetting2.
                    if ((isRecall3) || CMatrixData.matrixData.m_RPMCover.m_maxZoneSetting <= 31)
                    {
                        // Ends the send queued by Default_Click, if one is queued, before
                        // redrawing.
                        SendAction.Stop();
                        RefreshPage();
                    }
                }
               
            }
        }

        /// <summary>
        /// Creates the receiver for RPMGUIClass only if none exists, then subscribes this page's
        /// handler to its WndProc event.
        /// </summary>
        private void initialMSGWindow()
        {
            if (m_MsgRecver == null)
            {
                m_MsgRecver = new CommLibrary.MessageReceiver(MatrixCMD.RPMGUIClass, null);     //注入消息Hook
            }
            m_MsgRecver.WndProc += WindowMsg_recevierWndProc;
            System.Diagnostics.Debug.WriteLine("RVC200 window initial now....");
        }
        #endregion
        #region BUTTON_RPM200
        
     
        

        /// <summary>
        /// After a Yes and a connection check, StartRecall asks the device for its current
        /// settings. The reply path in WindowMsg_recevierWndProc then fills the page.
        /// </summary>
        void btn_loadFromDevice_Click(object sender, RoutedEventArgs e)
        {
            // "3、确定是否从设备加载参数?"
            // "加载参数" "警告"
            if (MessageBox.Show(MatrixSystemEditor.Language.LocalizationXamlManager.GetString("LoadParamsName"), MatrixSystemEditor.Language.LocalizationXamlManager.GetString("WarningName"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (!CMatrixData.isConnected())
                {
                    MessageBox.Show(Lib.Controls.LocalizationXamManager.GetString("ConnectRemoteName"), Lib.Controls.LocalizationXamManager.GetString("RPM200Name"), MessageBoxButton.OK);//请先连接设备!  RPM200
                    return;
                }

                StartRecall();
                return;
            }
        }
        /// <summary>
        /// After confirmation and a connection check, prepares a save. It clears the cached data
        /// for the three reply commands, resets the flags, locks the controls behind the spinner,
        /// and copies the device name and zone names from the UI into the model before sending.
        /// </summary>
        void btn_saveToDevice_Click(object sender, RoutedEventArgs e)
        {
            // 确定保存当前参数到设备?
            // 保存参数 警告
            if (MessageBox.Show(MatrixSystemEditor.Language.LocalizationXamlManager.GetString("SaveParamsName"), MatrixSystemEditor.Language.LocalizationXamlManager.GetString("WarningName"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (!CMatrixData.isConnected())
                {
                    MessageBox.Show(Lib.Controls.LocalizationXamManager.GetString("ConnectRemoteName"), Lib.Controls.LocalizationXamManager.GetString("RPM200Name"), MessageBoxButton.OK);//请先连接设备!   RPM200
                    return;
                }
                CutDataManager.ClearCMD_Data(MatrixCMD.F_RPM200_ZoneSetting);
                CutDataManager.ClearCMD_Data(MatrixCMD.F_RPM200_ZoneSetting2);
                CutDataManager.ClearCMD_Data(MatrixCMD.F_RPM200_Name);

                saveToDevBtn.IsEnabled = false;
                isRecall1 = false;
                isRecall2 = false;
                isRecall3 = false;
                SetBtnIsEnable(false);
                recallListenTimer.Stop();
                setRotateStatus(true);
                // Must run before the send, because this is the step that writes the zone names
                // and device name into the model.
                GetAllZoneBytes_toData();

                #region [900005-CE1545(145)][ALL][Send RPMSence by tcp only]

                // The send runs on a thread-pool task, so the UI thread is not held while it
                // transmits.
                Task.Factory.StartNew(() =>
                {
                    CMatrixData.matrixData.sendCMD_Save_RPM100Sence();
                });
                
                #endregion
            }
        }

        /// <summary>
        /// Loads a settings file with the IORPM200 filter, starting in the application folder. A
        /// file is accepted only if it deserializes and its AppID is 8. It is then copied into the
        /// model and either sent to the device when connected or shown directly.
        /// </summary>
        void btn_loadFromLocal_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog OpenFile = new Microsoft.Win32.OpenFileDialog();
            string filePath = AppDomain.CurrentDomain.BaseDirectory; 
            OpenFile.InitialDirectory = filePath;// @".\"; 
            OpenFile.Filter = MatrixSystemEditor.commom.IORPM200.fileFilter;
            OpenFile.DefaultExt = MatrixSystemEditor.commom.IORPM200.fileExeName;
            OpenFile.RestoreDirectory = true;
            bool? result = OpenFile.ShowDialog();
            if (result == true)
            {
                string filename = OpenFile.FileName;
               

                if (System.IO.File.Exists(filename))
                {
                    var aud = CSFileIO.FileIOUtility.ReadFromBinaryFile<MatrixSystemEditor.commom.IORPM200>(filename);
                    if (aud != null && aud.AppID == 8)
                    {
                        // ACK polling stops while the loaded settings replace the model.
                        recallListenTimer.Stop();
                        CMatrixData.matrixData.m_RPMCover.copy(aud,255);
                        if (CMatrixData.isConnected())
                        {
                            // When connected, the spinner stays on until a later RefreshPage or
                            // EndRecall clears it. Offline, the page is redrawn at once.
                            setRotateStatus(true);
                            CMatrixData.matrixData.sendCMD_Save_RPM100Sence();
                        }
                        else
                        {
                            RefreshPage();
                        }
                    }
                    else
                    {
                        // 'InvalidfileName
                        MessageBox.Show(Lib.Controls.LocalizationXamManager.GetString("InvalidfileName"));
                        // An invalid file leaves the model unchanged and starts the 6-second ACK
                        // timer.
                        recallListenTimer.Start();
                    }
                }
            }
        }
        /// <summary>
        /// Serialises m_RPMCover as it is in memory; nothing is read back from the controls first.
        /// </summary>
        void btn_SavePreset_tolocal_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog SaveFile = new Microsoft.Win32.SaveFileDialog();
            string filePath = AppDomain.CurrentDomain.BaseDirectory;
            SaveFile.InitialDirectory = filePath;// @".\";
            SaveFile.Filter = MatrixSystemEditor.commom.IORPM200.fileFilter;
            SaveFile.DefaultExt = MatrixSystemEditor.commom.IORPM200.fileExeName;
            SaveFile.RestoreDirectory = true;
            bool? result = SaveFile.ShowDialog();
            if (result == true)
            {
                string filename = SaveFile.FileName;
                CSFileIO.FileIOUtility.WriteToBinaryFile<MatrixSystemEditor.commom.IORPM200>(filename, CMatrixData.matrixData.m_RPMCover, false);
            }
        }
        #endregion
        #region COMBOX_CONTROLLER
        /// <summary>
        /// Each combo box stores its selected index directly as the byte value, so the label list
        /// defines the encoding. For example, choosing "0.5s" selects index 4 and sets m_chimeTime
        /// to 4.
        /// </summary>
        void ChimeTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            CMatrixData.matrixData.m_RPMCover.m_chimeTime = (byte)comboBox.SelectedIndex;
        }
        void MicVol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            CMatrixData.matrixData.m_RPMCover.m_micVolume = (byte)comboBox.SelectedIndex;
        }
        /// <summary>
        /// Index 0 is shown as "1", so the stored priority is one less than the number the user
        /// sees.
        /// </summary>
        private void Priority_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            CMatrixData.matrixData.m_RPMCover.m_priority = (byte)comboBox.SelectedIndex;
        }

        /// <summary>
        /// The volume lists have 33 labels, "0" to "32", so the stored byte equals the shown
        /// number.
        /// </summary>
        private void MasterVol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            CMatrixData.matrixData.m_RPMCover.m_masterVolume = (byte)comboBox.SelectedIndex;
        }

        private void ChimeVol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            CMatrixData.matrixData.m_RPMCover.m_chimeVolume = (byte)comboBox.SelectedIndex;
        }
        #endregion
        #region RPM200_CONTROLLER2

        /// <summary>
        /// Asks the model to clear the selected zone, passing the current device count. It then
        /// copies that zone's 60 bytes back into the row control and repaints it.
        /// </summary>
        void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            int zoneIndex = m_zonGroup.selZoneIndex;
            CMatrixData.matrixData.ClearZonedataWithIndex(zoneIndex, currentMaxDevice);
            // set data to uibyte board
            Array.Copy(CMatrixData.matrixData.m_RPMCover.m_rpmData[zoneIndex], m_rowZone.m_singleZoneByte, 60);
            m_rowZone.refreshAllSingPorts();
        }
        /// <summary>
        /// Same flow as btnClearAll_Click, but the model sets the selected zone's data instead of
        /// clearing it.
        /// </summary>
        void btnSelAll_Click(object sender, RoutedEventArgs e)
        {
            int zoneIndex = m_zonGroup.selZoneIndex;
            CMatrixData.matrixData.SetAllZonedataWithIndex(zoneIndex, currentMaxDevice);
            // set data to uibyte board
            Array.Copy(CMatrixData.matrixData.m_RPMCover.m_rpmData[zoneIndex], m_rowZone.m_singleZoneByte, 60);
            m_rowZone.refreshAllSingPorts();
        }
        #endregion
        #region CONTROLLER_

        /// <summary>
        /// The focus test stops text changes made by code while the box is unfocused from writing
        /// back into the model.
        /// </summary>
        void DeiveName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!((TextBox)sender).IsFocused)
            {
                return;
            }

            LConst.inputCheckValid16(sender as TextBox);
            // For the local device, the new name goes into the model and, through setDeiveName, to
            // the device module and the search-page list.
            if (CMatrixData.matrixData.m_RPMCover.IsLocalDevice)
            {
                string name = ((TextBox)sender).Text;
                // 同步到包含 dev 名的 zone 数据
                CMatrixData.matrixData.m_RPMCover.setDevName(name);
                setDeiveName(name);
            }
           
        }
        
        #endregion
        #region MyRegion
        /// <summary>
        /// Recomputes the zone layout and redraws the selected zone. The zone count is
        /// m_maxZoneSetting + 1 (a stored 7 gives 8 zones), and the device count comes from
        /// CheckA8Count.
        /// </summary>
        public void checkRowZoneTurn()
        {
            int tmcount = CMatrixData.matrixData.m_RPMCover.m_maxZoneSetting + 1;

            if (CMatrixData.IsTcpMode)
            {
                currentMaxDevice = 1;//因为TCP模式，设备肯定只有一台，但设备个数一般会超过1，故此处需要单独处理
                // Still called in TCP mode, but only to refill the device name and ID lists; its
                // count is discarded.
                CheckA8Count();
            }
            else
            {
                currentMaxDevice = CheckA8Count();
            }
            m_zonGroup.setRowZoneShare(tmcount);

            refreshZonePage();
        }

        /// <summary>
        /// Rejects any text containing a character other than a digit, '.' or '-'. "12.5" passes,
        /// "1a" fails, and an empty string passes because there is nothing to match.
        /// </summary>
        private static bool IsTextAllowed(String text)
        {
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }
        /// <summary>
        /// The spin value is 0-based while its text shows cvalue + 1, matching the zone count used
        /// by checkRowZoneTurn. For example, cvalue 15 stores 15 and displays "16".
        /// </summary>
        private void MaxZoneSetSpin_onSpinValueClickChangeEvent(object sender, int cvalue, EQFragType etype, int itg, EventArgs e)
        {
            int count = cvalue + 1;
            CMatrixData.matrixData.m_RPMCover.m_maxZoneSetting = (byte)cvalue;
            MaxZoneSetSpin.Value = cvalue;
            MaxZoneSetSpin.valueTxt = ((cvalue + 1).ToString());
            checkRowZoneTurn();
            Debug.WriteLine(cvalue);
        }
        #endregion
        #region ZoneControl_

        /// <summary>
        /// Choosing another zone refreshes the device count and redraws that zone's row from the
        /// model. Unlike checkRowZoneTurn, TCP mode here does not refill the device lists.
        /// </summary>
        private void m_zonGroup_m_ZoneGroupClickEvent(int index, System.Windows.Input.MouseButtonEventArgs e)
        {
            #region [900005-CE1545(96)][ZoneAssing,当前设备数量]
            if (CMatrixData.IsTcpMode)
            {
                currentMaxDevice = 1;//因为TCP模式，设备肯定只有一台，但设备个数一般会超过1，故此处需要单独处理
            }
            else
            {
                currentMaxDevice = CheckA8Count();
            }

            refreshZonePage();

            #endregion
          
        }

        /// <summary>
        /// On key presses in the zone group, the local device's name and zone names are copied from
        /// the UI into the model.
        /// </summary>
        private void M_zonGroup_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (CMatrixData.matrixData.m_RPMCover.IsLocalDevice)
            {
                GetAllZoneBytes_toData();
            }
        }

        /// <summary>
        /// The row control hands back its whole 60-byte zone array. The model's zone is cleared
        /// first, then overwritten with those bytes for the selected zone.
        /// </summary>
        void m_rowZone_m_OnPageZoneClickEvent(int devindex, byte[] mdata, RoutedEventArgs e)
        {
            int zoneIndex = m_zonGroup.selZoneIndex;
            CMatrixData.matrixData.ClearZonedataWithIndex(zoneIndex, currentMaxDevice);
            Array.Copy(mdata, CMatrixData.matrixData.m_RPMCover.m_rpmData[zoneIndex], 60);
        }

        #endregion

        /// <summary>
        /// Hands the model's zone names to the zone group, which copies them and updates its items.
        /// </summary>
        public void disPatchAllZoneNameBytes_toZoneGoup()
        {
            m_zonGroup.copyAllZoneName_fromDataAndUpdate(CMatrixData.matrixData.m_RPMCover.m_zoneName);
        }
        /// <summary>
        /// Wires the zone controls' events and fills the combo sources. Every combo starts at index
        /// 0 until updateRPMSenceFromData sets the stored values.
        /// </summary>
        public void InitUI()
        {
            m_zonGroup.m_ZoneGroupClickEvent += new ZoneControl.ZoneGroup.OnZoneGrupSelectEvent(m_zonGroup_m_ZoneGroupClickEvent);
            m_rowZone.m_OnPageZoneClickEvent += new ZoneControl.RowZoneUnit.OnPageZoneClickEvent(m_rowZone_m_OnPageZoneClickEvent);
            for (int i = 0; i < ChimeTimeData.Length; i++)
            {
                // Entry i reads 0.1*i+0.1 seconds, so index 0 is "0.1s" and index 4 is "0.5s".
                ChimeTimeData[i] = 0.1*i+0.1 + "s";
            }

            ChimeTime.ItemsSource = ChimeTimeData;
            ChimeTime.SelectedIndex = 0;
            for (int i = 0; i < PriorityData.Length; i++)
            {
                PriorityData[i] = (i + 1) + "";
            }
            Priority.ItemsSource = PriorityData;
            Priority.SelectedIndex = 0;

            // VolData is shared by the three volume combos, so all three show the same 0 to 32
            // list.
            for (int i = 0; i < VolData.Length; i++)
            {
                VolData[i] = i + "";
            }
            MicVol.ItemsSource = VolData;
            MicVol.SelectedIndex = 0;

            MasterVol.ItemsSource = VolData;
            MasterVol.SelectedIndex = 0;

            ChimeVol.ItemsSource = VolData;
            ChimeVol.SelectedIndex = 0;
        }

        string[] VolData = new string[33];

        /// <summary>
        /// Sets a 6-second interval and attaches the tick handler. It is called once, from the
        /// constructor, so the handler is attached once.
        /// </summary>
        private void InitTimer()
        {
            if (recallListenTimer == null)
            {
                recallListenTimer = new DispatcherTimer();
            }
            recallListenTimer.Interval = new TimeSpan(0, 0, 0, 6, 0);
            recallListenTimer.Tick += new EventHandler(recallListenTimer_Tick);
        }

        #region[900005 - ALL][ 1.RPC & RPM200 UI interaction optimization]
        /// <summary>
        /// Moves the device name and all zone names from the controls into m_RPMCover. It must run
        /// before any send to the device.
        /// </summary>
        public void GetAllZoneBytes_toData()
        {
            CMatrixData.matrixData.m_RPMCover.setDevName(DeiveName.Text);
            m_zonGroup.calcAllZoneNameBytes_fromAllItems_toGroups();
            CMatrixData.matrixData.m_RPMCover.copyAllZoneName(m_zonGroup.m_ZoneName);
        }
        #endregion
        /// <summary>
        /// Called when the replies are complete, or when a file is shown offline. It ends the
        /// recall state, redraws every control from the model, hides the spinner, restarts the
        /// 6-second ACK timer, and reapplies the screen-saver, LED and lock state. EndRecall stops
        /// the timer, so the restart has to come after it.
        /// </summary>
        public void RefreshPage()
        {
            EndRecall();
            //显示界面刷新
            updateRPMSenceFromData();

            setRotateStatus(false);
            recallListenTimer.Start();

            SetBtnIsEnable(true);
            UpdateScreenSaver();

            #region [900005-CE1545(119)][5.ScreenSaver] After 15S device freeze.
            showConLed();
            #endregion

            UpdateLock();
        }
        #region led
        /// <summary>
        /// Does nothing while the page is inactive. Otherwise it queues the status read at
        /// Background priority, so it runs after pending UI work and can be called from any thread.
        /// </summary>
        public void showConLed()
        {
            if (!pageActive)
            {
                return;
            }
            #region [900005-CE1545(152)] 
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,new ThreadStart(() =>
               {
                   conLed.LedStatus = CMatrixData.matrixData.gDevStatus(CMatrixData.matrixData.m_RPMCover.AppID, CMatrixData.matrixData.m_RPMCover.DevID);
               }));
            #endregion
        }
        #endregion

        #region page_controller
        /// <summary>
        /// Handles input in the four password boxes, psw0 to psw3, whose Tag holds their index. A
        /// filled box passes focus to the next one. When the last box changes, every box must be
        /// filled before its character code is compared with Firstpassword; a mismatch clears all
        /// four boxes and returns focus to psw0.
        /// </summary>
        private void psw_TextChanged(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (!((PasswordBox)sender).IsFocused)
            {
                return;
            }

            LConst.inputPwdCheckValid4(sender as PasswordBox);
            PasswordBox psw = sender as PasswordBox;
            int tag = int.Parse(psw.Tag.ToString());

            // Boxes 0 to 2 advance automatically: typing into psw1 (Tag 1) moves focus to psw2.
            if (tag != 3 && psw.Password != "")
            {
                PasswordBox psw1 = (PasswordBox)this.FindName(string.Format("psw{0}", tag + 1));
                psw1.Focus();
                psw1.SelectAll();
            }
            // While unlocked, a stored Firstpassword of 48 in all four slots skips the check
            // entirely.
            if (!islock && tag == 3)
            {
                int naturenum = 0;
                for (int j = 0; j < 4; j++)
                {
                    if (CMatrixData.matrixData.m_RPMCover.Firstpassword[j] == 48)
                    {
                        naturenum++;
                    }
                }
                if (naturenum == 4)
                {
                    return;
                }
                for (int i = 0; i < 4; i++)
                {
                    PasswordBox pswx = (PasswordBox)this.FindName(string.Format("psw{0}", i));
                    if (pswx.Password == "")
                    {
                        return;
                    }
                    // Convert.ToInt16 on a char yields its character code, which is compared with
                    // the stored byte for that position.
                    if ((Convert.ToInt16(pswx.Password[0]) != (CMatrixData.matrixData.m_RPMCover.Firstpassword[i])))
                    {
                        MessageBox.Show("The password is incorrect!");
                        psw0.Password = "";
                        psw1.Password = "";
                        psw2.Password = "";
                        psw3.Password = "";
                        psw0.Focus();
                    }
                }
            }
            if (islock && tag == 3)
            {
                for (int i = 0; i < 4; i++)
                {
                    PasswordBox pswx = (PasswordBox)this.FindName(string.Format("psw{0}", i));
                    if (pswx.Password == "")
                    {
                        return;
                    }
                    if ((Convert.ToInt16(pswx.Password[0]) != (CMatrixData.matrixData.m_RPMCover.Firstpassword [i])))
                    {
                        MessageBox.Show("The password is incorrect!");
                        psw0.Password = "";
                        psw1.Password = "";
                        psw2.Password = "";
                        psw3.Password = "";
                        psw0.Focus();
                    }
                }
            }


        }
        /// <summary>
        /// Filters keys for the password boxes. Digits from the top row or keypad, letters A to Z,
        /// Back and Delete pass; any other key is marked handled and dropped. Return runs lockClick
        /// first.
        /// </summary>
        private void psw_KeyDown(object sender, KeyEventArgs e)
        {
            Debug.WriteLine((int)e.Key);
            PasswordBox psw = sender as PasswordBox;
            if (psw == null)
            {
                return;
            }
            if (e.Key == Key.Return)
            {
                lockClick();
            }
            bool canBright = false;
            for (int i = 0; i < 10; i++)
            {
                // The Key enum values D0 to D9 and NumPad0 to NumPad9 are consecutive, so adding i
                // walks each range.
                if ((e.Key == Key.NumPad0 + i) || (e.Key == Key.D0 + i))
                {
                    canBright = true;
                    break;
                }
            }
            ///字符键判断
            for (int j = 0; j < 26; j++)
            {
                if (e.Key == Key.A + j)
                {
                    canBright = true;
                    break;
                }
            }

            if ((e.Key == Key.Back) || (e.Key == Key.Delete))
            {
                canBright = true;
            }

            int Count = int.Parse(psw.Tag.ToString());
            Debug.WriteLine(psw.Password);
            // Backspace in an empty box moves back. In psw2 it clears psw1 and focuses it, and the
            // key is swallowed so it does not act again. In psw0 the box is just cleared.
            if ((e.Key == Key.Back) && (psw.Password == ""))
            {
                if (Count != 0)
                {
                    PasswordBox preoneBox = this.FindName("psw" + (Count - 1).ToString()) as PasswordBox;
                    preoneBox.Password = "";
                    preoneBox.Focus();
                    preoneBox.SelectAll();
                    canBright = false;
                }
                else
                {
                    psw.Password = "";
                }
            }

            if (!canBright)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A paste is allowed only for string data that passes IsTextAllowed; anything else is
        /// cancelled.
        /// </summary>
        private void psw_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (string)e.DataObject.GetData(typeof(String));
                if (!IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
        #endregion
        #region SYSTEM_EVENT
        /// <summary>
        /// Sends sendCMD_ACK_RPM on every 6-second tick.
        /// </summary>
        private void recallListenTimer_Tick(object sender, EventArgs e)
        {
            System.Threading.Thread.Sleep(1);
            CMatrixData.matrixData.sendCMD_ACK_RPM();
        }

        /// <summary>
        /// True between Window_Loaded and an unload; showConLed does nothing while it is false.
        /// </summary>
        bool pageActive = false;
        /// <summary>
        /// Starts the 2-second LED and ACK timer and stops the 6-second recall timer.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            pageActive = true;
            recallListenTimer.Stop();
            #region [900005-CE1545(146)][5.linkwitzrileyNew]
            ledTimer.Start();
            #endregion

        }

        
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            #region [900005-CE1545(35)][0GlobaleRegion Page to Window]
            ledTimer.Stop();
            pageActive = false;
            #endregion
        }
        /// <summary>
        /// Attached in the constructor. Besides marking the page inactive, it ends any recall,
        /// restoring the buttons and spinner, and stops the 6-second timer.
        /// </summary>
        void RPMPage_Unloaded(object sender, RoutedEventArgs e)
        {
            pageActive = false;
            EndRecall();
            recallListenTimer.Stop();
        }

        #endregion
        private void DeiveName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Shows the name in the text box and pushes it to the linked NewDeviceModule, when one is
        /// set. It also updates the search page's entry for this AppID and DevID.
        /// </summary>
        public void setDeiveName(string name)
        {
            DeiveName.Text = name;
            if (newDeviceModule != null)
            {
                newDeviceModule.DeviceName = name;
            }
            DanteLib.SingleTon<MatrixSystemEditor.PaageLeveI.SeachDevicePage>.GetInstance().SetDeviceName(CMatrixData.matrixData.m_RPMCover.AppID, CMatrixData.matrixData.m_RPMCover.DevID,DeiveName.Text);
        }

        /// <summary>
        /// Stores the checkbox state as 1 when checked and 0 otherwise; an indeterminate state also
        /// stores 0.
        /// </summary>
        private void ScreenSaver_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cbx = sender as CheckBox;
            byte cx = 0;
            if (cbx.IsChecked == true)
            {
                cx = 1;
            }
            else
            {
                cx = 0;
            }
            CMatrixData.matrixData.m_RPMCover.IsScreenSaver = cx;
        }
        /// <summary>
        /// Reverse of ScreenSaver_Click: only a stored 1 checks the box.
        /// </summary>
        public void UpdateScreenSaver()
        {
            ScreenSaverCheckBox.IsChecked = (CMatrixData.matrixData.m_RPMCover.IsScreenSaver == 1) ? true : false;
        }

        private void psw0_PasswordChanged(object sender, RoutedEventArgs e)
        {

        }
        //RPM200
        #region [900005-CE1545(145)][ALL][Send RPMSence by tcp only]
        private void Default_Click(object sender, RoutedEventArgs e)
        {
            // After confirmation and a connection check, resets the recall flags, shows the
            // spinner, and rebuilds the zone layout. It then queues sendCMD_RPM_DefaultSetting
            // through SendAction with the values 5000 and 3. The message handler stops that queue
            // once the zone and name replies are complete.
            if (MessageBox.Show(Lib.Controls.LocalizationXamManager.GetString("ResetParamsName"), WPFLocalization.LocalizationManager.ResourceManager.GetString("Warning"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                string name = Lib.Controls.LocalizationXamManager.GetString("RPM200Name");

                if (!CMatrixData.isConnected())
                {
                    MessageBox.Show(Lib.Controls.LocalizationXamManager.GetString("ConnectRemoteName"), name, MessageBoxButton.OK);//请先连接设备!
                    return;
                }
                DefaultBtn.IsEnabled = false;
                isRecall1 = false;
                isRecall2 = false;
                isRecall3 = false;
                SetBtnIsEnable(false);
                setRotateStatus(true);

                checkRowZoneTurn();
                SendAction.Add(new Action(() =>
            {
                CMatrixData.matrixData.sendCMD_RPM_DefaultSetting();
            }), 5000, 3);
            }
        }
        #endregion
        private void DeiveName_TextChanged_1(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called when the page is shown. It starts the LED timer, lays out the zones from the
        /// model and, if connected, recalls the device's settings behind the spinner.
        /// </summary>
        public void PageLoad()
        {
            ledTimer.Start();
            checkRowZoneTurn();
            if (CMatrixData.isConnected())
            {
                setRotateStatus(true);
                StartRecall();
            }

            SetBtnIsEnable(false);
        }


        /// <summary>
        /// True disables the four EnablePart panels and, unless OXLoadSaveOffLine is set, spins the
        /// indicator; false reverses both.
        /// </summary>
        public void setRotateStatus(bool sts)
        {
            EnablePart1.IsEnabled = !sts;
            EnablePart2.IsEnabled = !sts;
            EnablePart3.IsEnabled = !sts;
            EnablePart4.IsEnabled = !sts;

            if (!CMatrixData.OXLoadSaveOffLine)
            {
                rotateSpin.IsIndeterminate = sts;
            }

        }

        #region password
        private void RPM200lockbtn_Click(object sender, RoutedEventArgs e)
        {
            lockClick();
        }
        /// <summary>
        /// Applies the model's lockflag. 0 means unlocked: grid1 is enabled, opacity is full and
        /// the button offers Lock. Any other value means locked: grid1 is disabled, the zone row
        /// and EnablePart2 are dimmed to 0.6, and the button offers Unlock. Both branches copy the
        /// first four bytes of password into Firstpassword, which the password checks compare
        /// against.
        /// </summary>
        private void UpdateLock()
        {
            if (CMatrixData.matrixData.m_RPMCover.lockflag == 0)
            {
                Array.Copy(CMatrixData.matrixData.m_RPMCover.password, CMatrixData.matrixData.m_RPMCover.Firstpassword, 4);
                lockbtn.Content = WPFLocalization.LocalizationManager.ResourceManager.GetString("Lock");
                grid1.IsEnabled = true;
                islock = false;
                m_rowZone.Opacity = 1;
                EnablePart2.Opacity = 1;
            }
            else
            {
                Array.Copy(CMatrixData.matrixData.m_RPMCover.password, CMatrixData.matrixData.m_RPMCover.Firstpassword, 4);
                lockbtn.Content = WPFLocalization.LocalizationManager.ResourceManager.GetString("Unlock");
                grid1.IsEnabled = false;
                islock = true;
                m_rowZone.Opacity = 0.6;
                EnablePart2.Opacity = 0.6;
            }
        }
        /// <summary>
        /// Toggles the lock, and all four boxes must be filled. While locked, each character must
        /// match Firstpassword; while unlocked, any four characters become the new password. The
        /// flag then flips, the typed characters are stored as bytes in the system default
        /// encoding, and the boxes are cleared.
        /// </summary>
        void lockClick()
        {
            for (int j = 0; j < 4; j++)
            {
                PasswordBox passw = (PasswordBox)this.FindName(string.Format("psw{0}", j));
                if (passw.Password == "" || passw.Password == null)
                {
                    // An empty box gets a different warning when the device is unlocked and all
                    // four stored slots are 48.
                    if ((CMatrixData.matrixData.m_RPMCover.Firstpassword[0] == 48) && (CMatrixData.matrixData.m_RPMCover.Firstpassword[1] == 48) && (CMatrixData.matrixData.m_RPMCover.Firstpassword[2] == 48) && (CMatrixData.matrixData.m_RPMCover.Firstpassword[3] == 48) && (!islock))
                    {
                        MessageBox.Show(WPFLocalization.LocalizationManager.ResourceManager.GetString("PasswordEmptyANDUnlock"), WPFLocalization.LocalizationManager.ResourceManager.GetString("Warning"));
                        return;
                    }
                    else
                    {
                        MessageBox.Show(WPFLocalization.LocalizationManager.ResourceManager.GetString("Passwordempty"), WPFLocalization.LocalizationManager.ResourceManager.GetString("Warning"));
                        return;
                    }
                }
                else
                {
                    if (islock)
                    {
                        if (Convert.ToInt16(passw.Password[0]) != CMatrixData.matrixData.m_RPMCover.Firstpassword[j])
                        {
                            MessageBox.Show(WPFLocalization.LocalizationManager.ResourceManager.GetString("Wrongpassword"), WPFLocalization.LocalizationManager.ResourceManager.GetString("Warning"));
                            return;
                        }
                    }
                }

            }
            if (islock)
            {
                CMatrixData.matrixData.m_RPMCover.lockflag = 0;
            }
            else
            {
                CMatrixData.matrixData.m_RPMCover.lockflag = 1;
            }
            CMatrixData.matrixData.m_RPMCover.password = Encoding.Default.GetBytes(psw0.Password.ToString() + psw1.Password.ToString() + psw2.Password.ToString() + psw3.Password.ToString());

            // Offline, the new lock state is shown at once. When connected, the model is sent with
            // IsChangelanguage set to 1, and the UI changes when UpdateLock next runs, for example
            // on a name reply.
            if (!CMatrixData.isConnected())
            {
                UpdateLock();
            }
            else
            {
                setRotateStatus(true);
                CMatrixData.matrixData.m_RPMCover.IsChangelanguage = 1;
                CMatrixData.matrixData.sendCMD_Save_RPM100Sence();
            }
            psw0.Password = "";
            psw1.Password = "";
            psw2.Password = "";
            psw3.Password = "";
        }
        #endregion

        #region recall
        void SetBtnIsEnable(bool isEnable)
        {
            isEnable = true;
            loadFromDevBtn.IsEnabled = isEnable;
            
            saveToDevBtn.IsEnabled = isEnable;
            DefaultBtn.IsEnabled = isEnable;
            loadBtn.IsEnabled = isEnable;
            saveBtn.IsEnabled = isEnable;
        }

        /// <summary>
        /// Clears the three recall flags, re-enables the buttons, hides the spinner and stops the
        /// 6-second ACK timer. It is called at the start of RefreshPage and on unload.
        /// </summary>
        public void EndRecall()
        {
            isRecall1 = false;
            isRecall2 = false;
            isRecall3 = false;
            SetBtnIsEnable(true);
            setRotateStatus(false);
            recallListenTimer.Stop();
        }

        #region [900005-CE1545(145)][ALL][Send RPMSence by tcp only]

        /// <summary>
        /// Clears the cached data for the three reply commands, resets the flags and shows the
        /// spinner. It then sends the recall request and starts the 6-second ACK timer;
        /// WindowMsg_recevierWndProc finishes the recall once the replies are in.
        /// </summary>
        void StartRecall()
        {
            CutDataManager.ClearCMD_Data(MatrixCMD.F_RPM200_ZoneSetting);
            CutDataManager.ClearCMD_Data(MatrixCMD.F_RPM200_ZoneSetting2);
            CutDataManager.ClearCMD_Data(MatrixCMD.F_RPM200_Name);
            isRecall1 = false;
            isRecall2 = false;
            isRecall3 = false;
            SetBtnIsEnable(false);
            setRotateStatus(true);

            CMatrixData.matrixData.sendCMD_recallRPMCurrence();
            recallListenTimer.Start();
        }
        #endregion
        #endregion

        #region controlls
        #region [900005-CE1545(96)][ZoneAssing,当前设备数量]
        /// <summary>
        /// Counts the devices in the search page's list whose MachineID is 0x06. Each one's name
        /// and DeviceID are recorded at the same index in the two 60-slot lists, the ID as four
        /// uppercase hex digits (26 becomes "001A").
        /// </summary>
        public int CheckA8Count()
        {
            int indexDev = 0;
            foreach (MatrixSystemEditor.common.NDevInfo _dev in DanteLib.SingleTon<MatrixSystemEditor.PaageLeveI.SeachDevicePage>.GetInstance().m_devInfoList)
            {
                if (_dev.MachineID == 0x06)
                {
                    currentDeviceNameList[indexDev] = _dev.strDevName;
                    currentDeviceIDList[indexDev] = _dev.DeviceID.ToString("X4");
                    indexDev++;
                }
            }
            return indexDev;
        }
        #endregion
        #region [900005-CE1545(96)][ZoneAssing,选中zonegroup之后，数据获取]
        /// <summary>
        /// Copies the selected zone's 60 bytes into the row control at once, then queues the device
        /// count, names and repaint on the dispatcher at Normal priority. The queued part reads the
        /// shared device lists when it runs.
        /// </summary>
        private void refreshZonePage()
        {
            int zoneIndex = m_zonGroup.selZoneIndex;
            // set data to uibyte board
            Array.Copy(CMatrixData.matrixData.m_RPMCover.m_rpmData[zoneIndex], m_rowZone.m_singleZoneByte, 60);

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
            {
                m_rowZone.setDeviceCount(currentMaxDevice);
                m_rowZone.setDeviceNameAndDeviceID(currentDeviceNameList, currentDeviceIDList, currentMaxDevice);
                m_rowZone.refreshAllSingPorts();
            });
        }
        #endregion

        /// <summary>
        /// Pushes every model value into the controls: combo indices, the trimmed device name, and
        /// the max-zone spinner, which shows the stored value plus one. It then rebuilds the zone
        /// layout, hands the zone names to the zone group and redraws the selected zone. Setting
        /// SelectedIndex fires the SelectionChanged handlers, which write the same values back into
        /// the model.
        /// </summary>
        public void updateRPMSenceFromData()
        {
            #region 界面更新
            Debug.WriteLine("----------------更新 RPM 界面----------------");
            MicVol.SelectedIndex = CMatrixData.matrixData.m_RPMCover.m_micVolume;
            ChimeVol.SelectedIndex = CMatrixData.matrixData.m_RPMCover.m_chimeVolume;
            MasterVol.SelectedIndex = CMatrixData.matrixData.m_RPMCover.m_masterVolume;

            Priority.SelectedIndex = CMatrixData.matrixData.m_RPMCover.m_priority;
            ChimeTime.SelectedIndex = CMatrixData.matrixData.m_RPMCover.m_chimeTime;
            setDeiveName(CMatrixData.matrixData.m_RPMCover.nameofDevice().Trim());
            byte tm = CMatrixData.matrixData.m_RPMCover.m_maxZoneSetting;
            MaxZoneSetSpin.Value = tm;
            MaxZoneSetSpin.valueTxt = ((tm + 1).ToString());
            checkRowZoneTurn();
            // set name to fod view
            disPatchAllZoneNameBytes_toZoneGoup();
            refreshZonePage();
            #endregion
        }
        #endregion
    }
}
