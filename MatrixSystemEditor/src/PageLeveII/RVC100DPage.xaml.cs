/*
 * Edits the settings of an RVC-100D device, which are held in the shared object
 * CMatrixData.matrixData.m_RVC100DCover. These settings are channel names, mute and routing flags,
 * network routing flags, page flags, language, screensaver, device name and a four-character lock
 * password. Control handlers write straight into that object, and the device only receives changes
 * when a save path calls sendCMD_Save_RVC100DSence while connected. Loading the page fills the
 * device list and starts a 5-second recall timer. The timer keeps sending a recall command until a
 * window message arrives through MessageReceiver and leads to RefreshPage, which repaints every
 * control from the object and stops the timer. The lock state in islock is set only by UpdateLock,
 * from lockflag, and it decides how password entries are checked.
 */
using Lib.Controls;
using Microsoft.Win32;
using MultiNetworkInterfaceLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using System.Diagnostics;
using CommLibrary;
using CSFileIO;
using WPFLocalization.Properties;
using MatrixSystemEditor.common;
using DanteLib;
using MatrixSystemEditor.Controls;
using MatrixSystemEditor.PaageLeveI;

namespace MatrixSystemEditor.PageLeveII
{
    /// <summary>
    /// RVC100DPage.xaml 的交互逻辑
    /// </summary>
    public partial class RVC100DPage : Page
    {
        /// <summary>
        /// Within this class the field is only ever written in WindowMsg_recevierWndProc, and only
        /// with 0.
        /// </summary>
        public int ackStatus;//0表示收到设备包 1 等待设备响应 2响应超时

        /// <summary>
        /// Set from RVC_100DList at the combo box's selected index; its devID becomes the
        /// provisioned device ID.
        /// </summary>
        public CMatrixData.DevNamInfo currentRVCDevice;

        /// <summary>
        /// When non-null, UpdateDevName copies the device name into it; this class never assigns
        /// it.
        /// </summary>
        public NewDeviceModule newDeviceModule = null;

        /// <summary>
        /// Mirrors lockflag after UpdateLock runs; lockClick and psw_TextChanged use it to decide
        /// whether typed characters must match Firstpassword.
        /// </summary>
        bool islock = false;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, which is why ledTimer_Tick marshals
        /// its work onto the dispatcher.
        /// </summary>
        Timer ledTimer;

        /// <summary>
        /// A DispatcherTimer ticks on the UI thread; its interval and handler are set in InitTimer,
        /// and StartRecall and EndRecall switch it on and off.
        /// </summary>
        DispatcherTimer recallListenTimer = new DispatcherTimer();

        /// <summary>
        /// Holds the devName of each RVC_100DList entry in the same order, so a combo box index is
        /// also an index into RVC_100DList.
        /// </summary>
        List<string> rvcDevList = new List<string>();

        /// <summary>
        /// Receives the custom window messages for MatrixCMD.RVC100DUIClass; it is created once in
        /// initialMSGWindow.
        /// </summary>
        MessageReceiver m_MsgRecver;

        public RVC100DPage()
        {
            // The recall timer is configured before the message receiver is hooked up, so both
            // exist before any device message can arrive.
            this.InitializeComponent();
            InitTimer();
            initialMSGWindow();

            // ledTimer has no initializer, so this creates a 2000 ms timer; Stop leaves it idle
            // after its handler is attached.
            if (ledTimer == null)
            {
                ledTimer = new Timer(2000);
            }
            ledTimer.Elapsed += new ElapsedEventHandler(ledTimer_Tick);
            ledTimer.Stop();

            this.Unloaded += new RoutedEventHandler(RVC100DPage_Unloaded);
        }

        bool pageActive = false;

        /// <summary>
        /// Pads on the right with spaces up to maxlenth characters, e.g. "AB" with 5 gives "AB   ";
        /// input already that long or longer is returned unchanged.
        /// </summary>
        public static string AddStringLenth(string sourceStr, int maxlenth)
        {
            string addString = sourceStr;
            for (int i = 0; i < maxlenth - sourceStr.Length; i++)
            {
                addString += " ";
            }
            return addString;
        }

        /// <summary>
        /// Enables or disables the editing panels together; UpdateLock calls it after setting
        /// islock.
        /// </summary>
        public void UILock(bool isLock)
        {
            wcheckPanel.IsEnabled = !isLock;
            devPanel.IsEnabled = !isLock;
            bottomPanel.IsEnabled = !islock;
        }

        /// <summary>
        /// Cuts the string at its first NUL and puts a single space in place of the rest, e.g.
        /// "Mic\0\0\0" becomes "Mic "; a string with no NUL comes back unchanged.
        /// </summary>
        public static string StringRemoveLine(string str)
        {
            int index = str.IndexOf('\0');
            if (index == -1) return str;
            int len = str.Length;
            // The removed tail begins at the first NUL, so it cannot also occur earlier in the
            // string, and Replace only touches the end.
            return str.Replace(str.Substring(index, len - index), ""+' ');
        }

        /// <summary>
        /// Stops the busy spinner and the recall polling; RefreshPage and both unload handlers rely
        /// on this to end the recall loop.
        /// </summary>
        public void EndRecall()
        {
            setRotateStatus(false);
            recallListenTimer.Stop();
        }

        /// <summary>
        /// Rebuilds the device list, shows the spinner when connected and restarts recall polling;
        /// unlike Page_Loaded it also sets pageActive, which showConLed checks.
        /// </summary>
        public void PageLoad()
        {
            pageActive = true;
            cbxDevList.ItemsSource = rvcDevList;
            rvcDevList.Clear();
            foreach (var each in CMatrixData.matrixData.RVC_100DList)
            {
                rvcDevList.Add(each.devName);
            }
            // Index 0 picks the first RVC_100DList entry, which is what the combo box index is
            // mapped back to.
            cbxDevList.SelectedIndex = 0;
            if (CMatrixData.isConnected())
            {
                setRotateStatus(true);
            }
            StartRecall();
        }

        /// <summary>
        /// Repaints every control from m_RVC100DCover, then stops recall polling, so the first
        /// device reply that reaches here ends the recall loop.
        /// </summary>
        public void RefreshPage()
        {
            UpdateLanguage();
            updateAllChanelText();
            UpdateScreenSaver();
            updateAllChanelCheck();
            showDevInfo();
            UpdatePage();
            // UpdateLock runs after the other repaints because it copies password into
            // Firstpassword and sets islock, which the password handlers read next.
            UpdateLock();
            EndRecall();
            setRotateStatus(false);
        }

        /// <summary>
        /// In OXLoadSaveOffLine mode the spinner is left as it is.
        /// </summary>
        public void setRotateStatus(bool sts)
        {
            if (!CMatrixData.OXLoadSaveOffLine)
            {
                this.rotateSpin.IsIndeterminate = sts;
            }
        }

        public void setTitle(string strt)
        {
            this.Title = strt;
        }

        /// <summary>
        /// The machine ID shows as two upper-case hex digits and the device ID as four, e.g. 33
        /// gives "21" and device 5 gives "0005".
        /// </summary>
        public void ShowAppId_DeviceId()
        {
            this.lbApID.Text = CMatrixData.matrixData.rvc100DDevProvision.pMachineID.ToString("X2");
            this.lbDevID.Text = CMatrixData.matrixData.rvc100DDevProvision.pDeviceID.ToString("X4");
        }

        /// <summary>
        /// Does nothing unless pageActive is set; otherwise the LED update is queued at Background
        /// priority, so the method can be called from non-UI threads such as ledTimer_Tick.
        /// </summary>
        public void showConLed()
        {
            if (!pageActive)
            {
                return;
            }
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(() =>
            {
                // The LED value comes from gDevStatus for the provisioned machine and device IDs,
                // which cbxDevList_SelectionChanging sets.
                conLed.LedStatus = CMatrixData.matrixData.gDevStatus(CMatrixData.matrixData.rvc100DDevProvision.pMachineID, CMatrixData.matrixData.rvc100DDevProvision.pDeviceID);
            }
            ));
        }

        public void showDevInfo()
        {
            showConLed();
            UpdateDevName();
            ShowAppId_DeviceId();
        }
        // MSG management
        //------------------------
        /// <summary>
        /// 响应消息改变主界面
        /// </summary>
        /// <param name="CMD">消息</param>
        public void update(int CMD)
        {
            Debug.WriteLine("更新RVC100DPage界面....................." + CMD);
            // Only codes 89 and 93/96 are handled here; WindowMsg_recevierWndProc handles the same
            // codes plus 155 and 82.
            switch (CMD)
            {
                case 89:
                    showDevInfo();
                    break;
                case 93:
                case 96:
                    {
                        Debug.WriteLine("rvc msg current sence receive now.....................");
                        RefreshPage();
                    }
                    break;
                default: break;
            };
        }

        /// <summary>
        /// 这个是复选框
        /// </summary>
        public void updateAllChanelCheck()
        {
            String widgetName = "";
            CheckBox cb = null;
            // For channels 0–11 each flag byte packs two settings: bit 0 drives checkBox{i} and
            // bit 4 drives rout_cbx{i}, e.g. 0x11 checks both and 0x10 checks only the routing
            // box.
            for (int i = 0; i < 12; i++)
            {
                widgetName = String.Format("checkBox{0}", i);//这个是 通道mute 或者 选择窗口
                cb = this.FindName(widgetName) as CheckBox;
                // FindName returns null for names the page does not define, so missing widgets are
                // skipped.
                if (cb != null)
                {
                    byte mute_routing = (byte)(CMatrixData.matrixData.m_RVC100DCover.m_ChanControlFlag[i] & 1);
                    cb.IsChecked = mute_routing > 0;
                }
                //这个是路由路由选择
                widgetName = String.Format("rout_cbx{0}", i);
                cb = this.FindName(widgetName) as CheckBox;
                if (cb != null)
                {
                    byte rout = (byte)((CMatrixData.matrixData.m_RVC100DCover.m_ChanControlFlag[i] & 0x10) >> 4);
                    cb.IsChecked = rout > 0;
                }
            }

            // For channels 12–23 the whole byte is tested, so any non-zero flag shows as checked.
            for (int i = 12; i < 24; i++)
            {
                widgetName = String.Format("checkBox{0}", i);
                cb = this.FindName(widgetName) as CheckBox;
                if (cb != null)
                {
                    Byte data = CMatrixData.matrixData.m_RVC100DCover.m_ChanControlFlag[i];
                    cb.IsChecked = data > 0;
                }
            }
            for (int i = 0; i < 8; i++)
            {
                // Produces the names NET_IN00 to NET_IN07, matched to m_NETRoutingEnableFlag
                // entries 0–7.
                widgetName = String.Format("NET_IN0{0}", i);
                cb = this.FindName(widgetName) as CheckBox;
                if (cb != null)
                {
                    Byte data = CMatrixData.matrixData.m_RVC100DCover.m_NETRoutingEnableFlag[i];
                    cb.IsChecked = data > 0;
                }
            }
        }

        /// <summary>
        /// 这个是文字改变  也要小心当RVC处于连接状态的时候
        /// </summary>
        public void updateAllChanelText()
        {
            String widgetName = "";
            TextBox cb = null;
            // Each of the 24 name buffers is decoded with Encoding.Default, cut at its first NUL
            // and padded to 20 characters, e.g. bytes "Mic1\0…" give "Mic1" followed by 16 spaces.
            for (int i = 0; i < 24; i++)
            {
                widgetName = String.Format("textBox{0}", i);
                cb = this.FindName(widgetName) as TextBox;
                if (cb != null)
                {
                    cb.Text = AddStringLenth(StringRemoveLine(Encoding.Default.GetString(CMatrixData.matrixData.m_RVC100DCover.m_ChanControlName[i])), 20);
                }
            }
        }

        public void UpdateDevName(string name = null)
        {
            // An explicit name takes priority; otherwise the stored device name is used with
            // surrounding spaces trimmed.
            string Name = name ?? CMatrixData.matrixData.m_RVC100DCover.nameofDevice().Trim();
            if (null != newDeviceModule)
            {
                newDeviceModule.DeviceName = Name;
            }
            eDevName.Text = Name;
            // The search page's entry for this device, keyed by AppID and DevID, gets the same
            // name.
            SingleTon<SeachDevicePage>.GetInstance().SetDeviceName(CMatrixData.matrixData.m_RVC100DCover.AppID, CMatrixData.matrixData.m_RVC100DCover.DevID, Name);
        }

        public void UpdateLanguage()
        {
            // The value 1 selects language and 0 selects language2; any other value leaves both
            // unselected.
            language.IsSelected = (CMatrixData.matrixData.m_RVC100DCover.language == 1);
            language2.IsSelected = (CMatrixData.matrixData.m_RVC100DCover.language == 0);
        }

        public void UpdatePage()
        {
            // The three pagecheckbox controls must exist, because FindName's result is used
            // without a null check; only a flag value of exactly 1 checks a box.
            for (int i = 0; i < 3; i++)
            {
                CheckBox cb = this.FindName(string.Format("pagecheckbox{0}", i)) as CheckBox;
                cb.IsChecked = (CMatrixData.matrixData.m_RVC100DCover.pageFlag[i] == 1);
            }
        }

        public void UpdateScreenSaver()
        {
            ScreenSaverCheckBox.IsChecked = (CMatrixData.matrixData.m_RVC100DCover.IsScreenSaver == 1);
        }

        /// <summary>
        /// Returns true only when the text has nothing but digits, '.' and '-'; an empty string
        /// passes. psw_Pasting uses it to filter pasted text.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            Regex regex = new Regex("[^0-9.-]+");
            return !regex.IsMatch(text);
        }

        #region 窗口与菜单	
        /// <summary>
        /// After confirmation and a connection check this only restarts recall polling; the data
        /// arrives later through WindowMsg_recevierWndProc.
        /// </summary>
        private void btnLoadFromDevice_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBoxResult.Yes == MessageBox.Show(WPFLocalization.LocalizationManager.ResourceManager.GetString("MSGLoadFromDevice"), WPFLocalization.LocalizationManager.ResourceManager.GetString("Warning"), MessageBoxButton.YesNo))
            {
                if (!CMatrixData.isConnected())
                {
                    MessageBox.Show(WPFLocalization.LocalizationManager.ResourceManager.GetString("MSGNoConnectDev"), LocalizationXamManager.GetString("RVC100DName"), MessageBoxButton.OK);
                    return;
                }
                StartRecall();
            }
        }

        /// <summary>
        /// Loads a binary IORVC100D preset into m_RVC100DCover, copied with mask 0xff, and only
        /// sends it to the device when connected.
        /// </summary>
        private void btnLoadPreFromLocal_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            string fileDir = System.AppDomain.CurrentDomain.BaseDirectory;
            ofd.InitialDirectory = fileDir;
            ofd.Filter = IORVC100D.FileFilter;
            ofd.DefaultExt = IORVC100D.FileExeName;
            ofd.RestoreDirectory = true;
            if (ofd.ShowDialog() == true)
            {
                string path = ofd.FileName;
                if (File.Exists(path))
                {
                    var io = CSFileIO.FileIOUtility.ReadFromBinaryFile<IORVC100D>(path);
                    // A preset is only accepted when its AppID is 33, the same machine ID that
                    // cbxDevList_SelectionChanging provisions; null or other IDs show the
                    // invalid-preset message.
                    if (io != null && io.AppID == 33)
                    {
                        CMatrixData.matrixData.m_RVC100DCover.copy(io, 0xff);
                        if (CMatrixData.isConnected())
                        {
                            setRotateStatus(true);
                            CMatrixData.matrixData.sendCMD_Save_RVC100DSence();
                        }
                    }
                    else
                    {
                        MessageBox.Show(WPFLocalization.LocalizationManager.ResourceManager.GetString("MSGInvalidFilePreset"));
                    }
                }
            }
        }

        /// <summary>
        /// Writes the current m_RVC100DCover to disk, including any edits that have not been sent
        /// to the device.
        /// </summary>
        private void btnSavePresetToLocal_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            string fileDir = System.AppDomain.CurrentDomain.BaseDirectory;
            sfd.InitialDirectory = fileDir;
            sfd.Filter = IORVC100D.FileFilter;
            sfd.DefaultExt = IORVC100D.FileExeName;
            sfd.RestoreDirectory = true;
            if (sfd.ShowDialog() == true)
            {
                string path = sfd.FileName;
                CSFileIO.FileIOUtility.WriteToBinaryFile<IORVC100D>(path, CMatrixData.matrixData.m_RVC100DCover, false);
            }
        }

        /// <summary>
        /// After confirmation, pushes the whole current settings object to the device; the spinner
        /// stays on until a reply leads to RefreshPage.
        /// </summary>
        private void btnSaveToDevice_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBoxResult.Yes == MessageBox.Show(WPFLocalization.LocalizationManager.ResourceManager.GetString("MSGChangeDevice"), WPFLocalization.LocalizationManager.ResourceManager.GetString("Warning"), MessageBoxButton.YesNo))
            {
                if (!CMatrixData.isConnected())
                {
                    MessageBox.Show(WPFLocalization.LocalizationManager.ResourceManager.GetString("MSGNoConnectDev"), LocalizationXamManager.GetString("RVC100DName"), MessageBoxButton.OK);
                    return;
                }
                setRotateStatus(true);
                CMatrixData.matrixData.sendCMD_Save_RVC100DSence();
            }
        }

        private void cbxDevList_SelectionChanging(object sender, SelectionChangingEventArgs e)
        {
            // Uses SelectedIndex directly as an index into RVC_100DList, relying on rvcDevList
            // having the same order.
            currentRVCDevice = CMatrixData.matrixData.RVC_100DList[cbxDevList.SelectedIndex];

            int machindid = 33;
            int deviceid = currentRVCDevice.devID;
            CMatrixData.matrixData.rvc100DDevProvision.pMachineID = (ushort)machindid;
            CMatrixData.matrixData.rvc100DDevProvision.pDeviceID = (ushort)deviceid;
            // Shown as lower-case hex without padding, e.g. 33 gives "21", unlike the padded form
            // in ShowAppId_DeviceId.
            lbApID.Text = machindid.ToString("x");
            lbDevID.Text = deviceid.ToString("x");
        }

        /// <summary>
        /// Enforces that at least one channel in each group of twelve (0–11, 12–23) keeps bit 0
        /// set; the routing bits in the upper nibble are preserved.
        /// </summary>
        private void chanel_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            int tag = int.Parse(cb.Tag.ToString());

            bool? ischeck = cb.IsChecked;
            Byte checkedbyte = 0;
            if (ischeck == true)
            {
                checkedbyte = 1;
            }
            else
            {
                checkedbyte = 0;
            }

            int count = 0;

            int pagestart = 0;
            int pageEnd = 0;
            int Num = 0;

            if (tag < 12)
            {
                pagestart = 0;
                pageEnd = 12;
                Num = 11;
            }
            else
            {

                pagestart = 12;
                pageEnd = 24;
                Num = 11;
            }

            // Counts the other channels in the group whose bit 0 is clear; 11 means the clicked
            // channel is the only one still set.
            for (int i = pagestart; i < pageEnd; i++)
            {
                if (i != tag && (byte)(CMatrixData.matrixData.m_RVC100DCover.m_ChanControlFlag[i] & 0x01) == 0)
                {
                    count++;
                }
            }

            // If every other channel is off, the click is undone: the box is forced checked and
            // bit 0 set, so the last active channel cannot be turned off.
            if (count == Num)
            {
                cb.IsChecked = true;
                // Clearing the low nibble first means the following addition cannot carry into the
                // upper nibble, e.g. 0x11 becomes 0x10 and then 0x11.
                CMatrixData.matrixData.m_RVC100DCover.m_ChanControlFlag[tag] &= 0xf0;
                CMatrixData.matrixData.m_RVC100DCover.m_ChanControlFlag[tag] += 1;
            }
            else
            {
                CMatrixData.matrixData.m_RVC100DCover.m_ChanControlFlag[tag] &= 0xf0;
                // Clearing the low nibble and then adding 0 or 1, e.g. unchecking 0x11 gives 0x10,
                // so routing bit 4 survives.
                CMatrixData.matrixData.m_RVC100DCover.m_ChanControlFlag[tag] += checkedbyte;
            }
            Debug.WriteLine("checkbox  value is  " + checkedbyte);
        }

        private void CSwitcher_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Resets the settings object to defaults and shows the default name; offline it stops
        /// there, and when connected it also sets all four password bytes to '0' before saving.
        /// </summary>
        private void Default_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBoxResult.Yes != MessageBox.Show(WPFLocalization.LocalizationManager.ResourceManager.GetString("DefaultSTR"), WPFLocalization.LocalizationManager.ResourceManager.GetString("Warning"), MessageBoxButton.YesNo))
            {
                return;
            }
            eDevName.Text = LocalizationXamManager.GetString("RVC100DName");
            CMatrixData.matrixData.m_RVC100DCover.SetDefault();
            if (!CMatrixData.isConnected())
            {
                MessageBox.Show(WPFLocalization.LocalizationManager.ResourceManager.GetString("MSGNoConnectDev"), LocalizationXamManager.GetString("RVC100DName"), MessageBoxButton.OK);
                return;
            }
            setRotateStatus(true);
            for (int i = 0; i < 4; i++)
                CMatrixData.matrixData.m_RVC100DCover.password[i] = (Byte)'0';
            CMatrixData.matrixData.sendCMD_Save_RVC100DSence();
        }

        /// <summary>
        /// Only shows the lock notice when lockflag is 1; the actual blocking of input comes from
        /// UILock disabling the panels.
        /// </summary>
        private void grid1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (CMatrixData.matrixData.m_RVC100DCover.lockflag == 1)
            {
                MessageBox.Show(LocalizationXamManager.GetString("LockName"));
            }
        }

        /// <summary>
        /// Called once from the constructor; it creates the receiver for the RVC100DUIClass message
        /// and attaches the handler.
        /// </summary>
        private void initialMSGWindow()
        {
            if (m_MsgRecver == null)
                m_MsgRecver = new MessageReceiver(MatrixCMD.RVC100DUIClass);
            // add event handler
            m_MsgRecver.WndProc += WindowMsg_recevierWndProc;
        }

        /// <summary>
        /// recallListenTimer already has a field initializer, so the null branch does not run; this
        /// sets the 5-second interval and attaches the tick handler without starting the timer.
        /// </summary>
        private void InitTimer()
        {
            if (recallListenTimer == null)
            {
                recallListenTimer = new System.Windows.Threading.DispatcherTimer();
            }
            // call back after 5 sec
            recallListenTimer.Interval = new TimeSpan(0, 0, 0, 5, 0);

            recallListenTimer.Tick += recallListenTimer_Tick;
        }

        /// <summary>
        /// Stores an edited channel name according to its Encoding.Default byte length: more than
        /// 11 bytes restores the stored name, exactly 11 copies 11 bytes, and fewer are padded to
        /// 10.
        /// </summary>
        private void inouttextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

            TextBox cb = sender as TextBox;
            int tag = int.Parse(cb.Tag.ToString());
            if (Encoding.Default.GetBytes(cb.Text).Length > 11)
            {
                // Setting Text raises this handler again with the restored name, which then passes
                // through one of the shorter-length branches.
                cb.Text = StringRemoveLine(Encoding.Default.GetString(CMatrixData.matrixData.m_RVC100DCover.m_ChanControlName[tag]).Trim()).Trim();
            }
            else if (Encoding.Default.GetBytes(cb.Text).Length == 11)
            {
                // The trimmed text is padded back to 11 characters; bytes beyond index 10 in the
                // buffer are left as they were.
                byte[] array = Encoding.Default.GetBytes(AddStringLenth(cb.Text.Trim(), 11));
                for (int i = 0; i < 11; i++)
                {
                    CMatrixData.matrixData.m_RVC100DCover.m_ChanControlName[tag][i] = (array[i]);
                }
            }
            else
            {
                // Example: "Mic" becomes "Mic" plus seven spaces, bytes 0–9 are written and bytes
                // 10–19 stay zero after the Clear, so the buffer must hold at least 20 bytes.
                byte[] array = Encoding.Default.GetBytes(AddStringLenth(cb.Text.Trim(), 10));
                Array.Clear(CMatrixData.matrixData.m_RVC100DCover.m_ChanControlName[tag], 0, 20);
                for (int i = 0; i < 10; i++)
                {
                    CMatrixData.matrixData.m_RVC100DCover.m_ChanControlName[tag][i] = (array[i]);
                }
            }
        }

        /// <summary>
        /// The switcher's iTag becomes the language value; offline the selection is just repainted,
        /// while online IsChangelanguage is set and everything is saved, with the repaint coming
        /// from the device reply.
        /// </summary>
        private void Language_Click(object sender, RoutedEventArgs e)
        {
            CSwitcher cb = sender as CSwitcher;
            CMatrixData.matrixData.m_RVC100DCover.language = ((byte)cb.iTag);
            if (!CMatrixData.isConnected())
            {
                UpdateLanguage();
                return;
            }
            setRotateStatus(true);
            CMatrixData.matrixData.m_RVC100DCover.IsChangelanguage = 1;
            CMatrixData.matrixData.sendCMD_Save_RVC100DSence();
        }

        /// <summary>
        /// Runs on a timer thread, so the work is queued to the dispatcher and blocks the UI thread
        /// for 80 ms there.
        /// </summary>
        private void ledTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!CMatrixData.OXLoadSaveOffLine)
            {
                this.Dispatcher.InvokeAsync(new Action(() =>
                {
                    // showConLed queues its own Background-priority update, so the LED change
                    // actually runs after the ACK below has been sent.
                    showConLed();
                    System.Threading.Thread.Sleep(80);
                    CMatrixData.matrixData.sendCMD_ACK();
                }));
            }
        }

        private void lockbtn_Click(object sender, RoutedEventArgs e)
        {
            lockClick();
        }

        /// <summary>
        /// Toggles the lock. All four boxes must be filled, and when locked each entry must match
        /// Firstpassword. The entries then become the new password.
        /// </summary>
        private void lockClick()
        {
            for (int i = 0; i < 4; i++)
            {
                PasswordBox widget = this.FindName(string.Format("psw{0}", i)) as PasswordBox;
                if (widget.Password == "" || widget.Password == null)
                {
                    // The message differs when the page is unlocked and the stored first password
                    // is all '0' characters, which is the state that SetDefault-plus-save leaves.
                    if (CMatrixData.matrixData.m_RVC100DCover.Firstpassword[0] == (Byte)'0' && CMatrixData.matrixData.m_RVC100DCover.Firstpassword[1] == (Byte)'0' && CMatrixData.matrixData.m_RVC100DCover.Firstpassword[2] == (Byte)'0' && CMatrixData.matrixData.m_RVC100DCover.Firstpassword[3] == (Byte)'0' && islock == false)
                    {
                        MessageBox.Show(WPFLocalization.LocalizationManager.ResourceManager.GetString("PasswordEmptyANDUnlock"), WPFLocalization.LocalizationManager.ResourceManager.GetString("Warning"));
                    }
                    else
                    {
                        MessageBox.Show(WPFLocalization.LocalizationManager.ResourceManager.GetString("Passwordempty"), WPFLocalization.LocalizationManager.ResourceManager.GetString("Warning"));
                    }
                    return;
                }
                else
                {
                    // Compares the character code with the stored byte, e.g. '1' gives 49, which
                    // matches 0x31; when unlocked no check is made because the entries define the
                    // new password.
                    if (islock == true && Convert.ToInt16(widget.Password[0]) != CMatrixData.matrixData.m_RVC100DCover.Firstpassword[i])
                    {
                        MessageBox.Show(WPFLocalization.LocalizationManager.ResourceManager.GetString("Wrongpassword"), WPFLocalization.LocalizationManager.ResourceManager.GetString("Warning"));
                        return;
                    }
                }
            }

            if (islock)
            {
                CMatrixData.matrixData.m_RVC100DCover.lockflag = 0;//unlock
            }
            else
            {
                CMatrixData.matrixData.m_RVC100DCover.lockflag = 1;//lock
            }

            // Encoding.Default turns four digit entries into four bytes, e.g. "0123" gives 0x30
            // 0x31 0x32 0x33.
            CMatrixData.matrixData.m_RVC100DCover.password = Encoding.Default.GetBytes(
                psw0.Password.ToString() +
                psw1.Password.ToString() +
                psw2.Password.ToString() +
                psw3.Password.ToString());
            // Offline, UpdateLock applies the new state and copies password into Firstpassword at
            // once; online, that happens when the device reply leads to RefreshPage.
            if (!CMatrixData.isConnected())
            {
                UpdateLock();
            }
            else
            {
                setRotateStatus(true);
                CMatrixData.matrixData.m_RVC100DCover.IsChangelanguage = 1;//设置不是主动锁
                CMatrixData.matrixData.sendCMD_Save_RVC100DSence();
            }

            // The boxes are cleared on every path that gets this far, so the entered code does not
            // stay on screen.
            psw0.Password = "";
            psw1.Password = "";
            psw2.Password = "";
            psw3.Password = "";
        }

        /// <summary>
        /// Does the same work as PageLoad but leaves pageActive as it is, so showConLed only draws
        /// after PageLoad has run.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            cbxDevList.ItemsSource = rvcDevList;
            rvcDevList.Clear();
            foreach (var each in CMatrixData.matrixData.RVC_100DList)
            {
                rvcDevList.Add(each.devName);
            }
            cbxDevList.SelectedIndex = 0;
            if (CMatrixData.isConnected())
            {
                setRotateStatus(true);
            }
            StartRecall();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops recall polling, leaves ledTimer stopped and clears pageActive, so any later
            // showConLed calls do nothing.
            EndRecall();
            ledTimer.Start();
            ledTimer.Stop();
            pageActive = false;
        }

        /// <summary>
        /// Same rule as for the channels: of the three page flags, at least one must stay on.
        /// </summary>
        private void pageclick(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            int tag = int.Parse(cb.Tag.ToString());

            bool? ischeck = cb.IsChecked;
            Byte checkedbyte = 0;
            if (ischeck == true)
            {
                checkedbyte = 1;
            }
            else
            {
                checkedbyte = 0;
            }

            int count = 0;

            for (int i = 0; i < 3; i++)
            {
                if (i != tag && CMatrixData.matrixData.m_RVC100DCover.pageFlag[i] == 0)
                {
                    count++;
                }
            }

            // Example: flags {1,0,0} and unchecking box 0 gives count 2, so the box is re-checked
            // and the flag stays 1.
            if (count == 2)
            {
                cb.IsChecked = true;
                CMatrixData.matrixData.m_RVC100DCover.pageFlag[tag] = 1;
            }
            else
            {
                CMatrixData.matrixData.m_RVC100DCover.pageFlag[tag] = checkedbyte;
            }
        }

        /// <summary>
        /// Limits each password box to digits, letters, Backspace and Delete; Enter triggers
        /// lockClick, and Backspace in an empty box moves back to the previous box.
        /// </summary>
        private void psw_KeyDown(object sender, KeyEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine((int)e.Key);
            var pb = sender as PasswordBox;
            if (null == pb)
            {
                return;
            }
            // Any key pressed with Shift held is swallowed.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {//判断是否按住Shift键
                e.Handled = true;
            }
            else
            {
                if (((int)e.Key < (int)Key.D0 || (int)e.Key > (int)Key.D9) && ((int)e.Key < (int)Key.NumPad0 || (int)e.Key > (int)Key.NumPad9) && ((int)e.Key < (int)Key.A || (int)e.Key > (int)Key.Z))
                {//判断是否被按下的键是否为数字键.以及正常编辑键
                    if (e.Key != Key.Delete && e.Key != Key.Back && e.Key != Key.Tab && e.Key != Key.Return)
                    {
                        e.Handled = true;
                    }
                }
            }
            if (e.Key == Key.Return)
            {
                lockClick();
            }

            // keycheck recomputes the allowed set from scratch, so Tab and Return, let through
            // above, are still marked handled at the end.
            bool keycheck = false;
            for (int i = 0; i < 10; i++)
            {
                if (e.Key == Key.NumPad0 + i || e.Key == Key.D0 + i)
                {
                    keycheck = true;
                    break;
                }
            }

            for (int i = 0; i < 26; i++)
            {
                if (e.Key == Key.A + i)
                {
                    keycheck = true;
                    break;
                }
            }



            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                keycheck = true;
            }
            int wid = int.Parse(pb.Tag.ToString());
            System.Diagnostics.Debug.WriteLine(pb.Password);
            // Backspace in an already empty box clears and focuses the previous box and consumes
            // the key; in box 0 it just clears that box.
            if (e.Key == Key.Back && pb.Password == "")
            {
                if (wid != 0)
                {
                    PasswordBox temp = this.FindName("psw" + (wid - 1).ToString()) as PasswordBox;
                    temp.Password = "";
                    temp.Focus();
                    temp.SelectAll();
                    keycheck = false;
                }
                else
                {
                    pb.Password = "";
                }
            }

            if (keycheck == false)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Cancels a paste unless it is string data made only of digits, '.' and '-'.
        /// </summary>
        private void psw_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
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

        /// <summary>
        /// Moves focus along boxes 0→3 as characters are entered. Once box 3 is filled, the four
        /// characters are checked against Firstpassword.
        /// </summary>
        private void psw_TextChanged(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded)
            {
                return;
            }
            var pb = sender as PasswordBox;
            // Holding either Shift key wipes the box on any change.
            bool isdelete = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            if (isdelete)
            {
                pb.Clear();
            }
            int wid = int.Parse(pb.Tag.ToString());
            if (wid != 3)
            {
                if (pb.Password != "")
                {
                    PasswordBox cb = this.FindName(string.Format("psw{0}", wid + 1)) as PasswordBox;
                    cb.Focus();
                    cb.SelectAll();
                }
            }

            if (islock == false)
            {
                // When unlocked with a stored first password of all '0' characters no check is
                // made, so a fresh password can be typed freely.
                if (wid == 3)
                {
                    int count = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        if (CMatrixData.matrixData.m_RVC100DCover.Firstpassword[i] == (Byte)'0')
                        {
                            count++;
                        }
                    }
                    if (count == 4)
                    {
                        return;
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        PasswordBox cb = this.FindName(string.Format("psw{0}", i)) as PasswordBox;
                        if (cb.Password == "")
                        {
                            return;
                        }
                        // On a mismatch every box is cleared, so the next loop pass finds box 1
                        // empty and returns, and the message is shown at most once.
                        if (Convert.ToInt16(cb.Password[0]) != CMatrixData.matrixData.m_RVC100DCover.Firstpassword[i])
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

            // When locked, the same four-way comparison runs without the all-'0' exemption.
            if (islock == true && wid == 3)
            {
                for (int i = 0; i < 4; i++)
                {
                    PasswordBox cb = this.FindName(string.Format("psw{0}", i)) as PasswordBox;
                    if (cb.Password == "")
                    {
                        return;
                    }
                    if (Convert.ToInt16(cb.Password[0]) != CMatrixData.matrixData.m_RVC100DCover.Firstpassword[i])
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

        private void psw0_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void psw0_Pasting(object sender, DataObjectPastingEventArgs e)
        {

        }

        private void psw0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Sends the recall request once per 5-second tick for as long as the timer runs.
        /// </summary>
        private void recallListenTimer_Tick(object sender, EventArgs e)
        {
            CMatrixData.matrixData.sendCMD_recallRPVC300urrence();
        }

        /// <summary>
        /// Sets or clears bit 4 of a channel's flag while keeping the low nibble, e.g. 0x01 with
        /// the box checked becomes 0x11.
        /// </summary>
        private void Route_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            int tag = int.Parse(cb.Tag.ToString());

            bool? ischeck = cb.IsChecked;
            Byte checkedbyte = 0;
            if (ischeck == true)
            {
                checkedbyte = 1;
            }
            else
            {
                checkedbyte = 0;
            }
            CMatrixData.matrixData.m_RVC100DCover.m_ChanControlFlag[tag] &= 0x0f;
            CMatrixData.matrixData.m_RVC100DCover.m_ChanControlFlag[tag] += (Byte)(checkedbyte << 4);
        }

        /// <summary>
        /// Stores 1 or 0 for the network input whose index is the checkbox Tag.
        /// </summary>
        private void Route_CheckBox_NET_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            int tag = int.Parse(cb.Tag.ToString());

            bool? ischeck = cb.IsChecked;
            Byte checkedbyte = 0;
            if (ischeck == true)
            {
                checkedbyte = 1;
            }
            else
            {
                checkedbyte = 0;
            }
            CMatrixData.matrixData.m_RVC100DCover.m_NETRoutingEnableFlag[tag] = checkedbyte;
        }

        /// <summary>
        /// Attached in the constructor; clears pageActive and stops recall polling when the page
        /// leaves the visual tree.
        /// </summary>
        private void RVC100DPage_Unloaded(object sender, RoutedEventArgs e)
        {
            pageActive = false;
            EndRecall();
        }

        /// <summary>
        /// Stores 1 for checked and 0 otherwise; the value reaches the device only with the next
        /// save.
        /// </summary>
        private void ScreenSaver_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            bool? ischeck = cb.IsChecked;
            Byte checkedbyte = 0;
            if (ischeck == true)
            {
                checkedbyte = 1;
            }
            else
            {
                checkedbyte = 0;
            }
            CMatrixData.matrixData.m_RVC100DCover.IsScreenSaver = checkedbyte;
        }

        /// <summary>
        /// DispatcherTimer fires its first Tick after one full interval, so the first recall
        /// request goes out about 5 seconds after this call.
        /// </summary>
        private void StartRecall()
        {
            setRotateStatus(true);
            recallListenTimer.Start();
        }

        /// <summary>
        /// Clearing raises TextChanged, so whatever handler the box has sees an empty string.
        /// </summary>
        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TextBox cb = sender as TextBox;
            cb.Clear();
        }

        /// <summary>
        /// Handles device-name edits made by the user; changes made in code while the box lacks
        /// focus are ignored.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox cb = sender as TextBox;
            String tempStr = cb.Text;
            int index = 9;
            if (!cb.IsFocused) return;
            LConst.inputCheckValid16(cb);

            // Only boxes with TabIndex above 9 and fewer than 16 characters update the name, using
            // the same 11-byte rule as the channel names: more than 11 bytes reverts eDevName,
            // exactly 11 is kept, and shorter text is padded to 10.
            if (cb.TabIndex > index && cb.Text.Length < 16)
            {
                if (Encoding.Default.GetBytes(cb.Text).Length > 11)
                {
                    eDevName.Text = CMatrixData.matrixData.m_RVC100DCover.nameofDevice().Trim();
                    return;
                }
                if (Encoding.Default.GetBytes(cb.Text).Length == 11)
                {
                    CMatrixData.matrixData.m_RVC100DCover.setDevName(AddStringLenth(cb.Text.Trim(), 11));
                }
                else
                {
                    CMatrixData.matrixData.m_RVC100DCover.setDevName(AddStringLenth(cb.Text.Trim(), 10));
                }
            }

            // For a local device the displayed name takes tempStr, the text captured before
            // inputCheckValid16 ran.
            if (CMatrixData.matrixData.m_RVC100DCover.IsLocalDevice)
            {
                UpdateDevName(tempStr);
                ShowAppId_DeviceId();//这个是设备ID和类型设置
            }
        }

        private void textBox0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Applies lockflag to the page: 0 means unlocked and any other value locked. Both branches
        /// copy the first four password bytes into Firstpassword, so both arrays need at least four
        /// bytes.
        /// </summary>
        private void UpdateLock()
        {
            if (CMatrixData.matrixData.m_RVC100DCover.lockflag == 0)
            {
                Array.Copy(CMatrixData.matrixData.m_RVC100DCover.password, CMatrixData.matrixData.m_RVC100DCover.Firstpassword, 4);        //非连接状态也需要更改密码

                lockbtn.Content = WPFLocalization.LocalizationManager.ResourceManager.GetString("Lock");
                islock = false;
                devPanel.Opacity = 1;
                wcheckPanel.Opacity = 1;
            }
            else
            {
                Array.Copy(CMatrixData.matrixData.m_RVC100DCover.password, CMatrixData.matrixData.m_RVC100DCover.Firstpassword, 4);        //非连接状态也需要更改密码

                lockbtn.Content = WPFLocalization.LocalizationManager.ResourceManager.GetString("Unlock");
                islock = true;
                devPanel.Opacity = 0.6;
                wcheckPanel.Opacity = 0.6;
            }
            // islock, just set above, drives which panels UILock disables.
            UILock(islock);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        #endregion
        /// <summary>
        /// 返回MessageReceiver 自定义的windowsMSG消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowMsg_recevierWndProc(object sender, MessageEventArgs e)
        {
            // Reads the COPYDATASTRUCT that lParam points to and dispatches on its preWph code: 89
            // refreshes only the device info, while 93, 96, 155 and 82 repaint the whole page.
            if (e.Message == MatrixCMD.RVC100DUIClass)
            {
                // Any message RVC100DUIClass counts as a device reply for ackStatus.
                ackStatus = 0;
                // The new instance only provides the Type for PtrToStructure, and the unmarshalled
                // copy then replaces it.
                var copyDataStruct = new COPYDATASTRUCT();
                var mytype = copyDataStruct.GetType();
                copyDataStruct = (COPYDATASTRUCT)Marshal.PtrToStructure(e.lParam, mytype);
                Debug.WriteLine("更新RVC100DPage界面....................." + copyDataStruct.preWph);
                switch (copyDataStruct.preWph)
                {
                    case 89:
                        {
                            showDevInfo();
                        }
                        break;
                    case 93:
                    case 96:
                    case 155:
                        {
                            Debug.WriteLine("rvc msg current sence receive now.....................");
                            RefreshPage();
                        }
                        break;
                    case 82:
                        {
                            RefreshPage();
                        }
                        break;
                    default: break;
                };
            }
        }

        private void eDevName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void eDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
        }


    }
}
