/*
 * Edits the settings of a remote volume control device that live in the shared object
 * CMatrixData.matrixData.m_RVACover, and moves them to and from the device or a local file.
 * Control events write channel flags, routing flags, the name, the screen saver flag and the lock
 * and password straight into that shared object. The load, save and default buttons queue send
 * commands through SendAction. Device replies arrive as window messages through a MessageReceiver,
 * and a matching reply calls RefreshPage, which copies the shared object back into the controls
 * and starts the 2-second LED and ACK timer. Window_Loaded starts that timer and Page_Unloaded
 * stops it, and the pageActive flag gates name and status updates in between.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Interop;
using MatrixSystemEditor.common;
using MatrixSystemEditor.PaageLeveI;
using Microsoft.Win32;
using System.IO;
using System.Runtime.InteropServices;
using Lib.Controls;
using CommLibrary;
using MultiNetworkInterfaceLib;
using System.Timers;
using System.ComponentModel;
using DanteLib;
using WPFLocalization;


namespace MatrixSystemEditor.PageLeveII
{
    /// <summary>
    /// RemoteVolumeControlAndAudio.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteVolumeControlAndAudio : Page
    {
        /// <summary>
        /// Set from rvaDevProvision each time ShowAppID_deviceID runs.
        /// </summary>
        private DeviceProvision currentDevice;
        /// <summary>
        /// Mirrors m_RVACover.lockflag_A after UpdateLock runs. It decides whether password entry
        /// is checked against the stored code and which way lockClick toggles.
        /// </summary>
        private bool islock = false;
        /// <summary>
        /// Reset to 0 on every RVAGUIClass message.
        /// </summary>
        public int ackStatus;
        /// <summary>
        /// Optional. When it is set, UpdateDevName also pushes the device name to it.
        /// </summary>
        public Controls.NewDeviceModule newDeviceModule = null;
        /// <summary>
        /// Polls the connection LED and sends an ACK every 2000 ms while it runs.
        /// </summary>
        private System.Timers.Timer ledTimer;
        private MessageReceiver m_MsgRecver = null;
        /// <summary>
        /// True between Window_Loaded and Page_Unloaded. Name and status messages are ignored while
        /// it is false.
        /// </summary>
        private bool pageActive = false;
        /// <summary>
        /// Builds the controls and registers for device messages before any command is sent. The
        /// timer is created stopped, so polling only begins once the page loads or refreshes.
        /// </summary>
        public RemoteVolumeControlAndAudio()
        {
            InitializeComponent();
            initialMSGWindow();
            if (ledTimer == null)
            {
                ledTimer = new System.Timers.Timer(2000);

            }

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler has to
            // marshal its work to the dispatcher.
            ledTimer.Elapsed += new ElapsedEventHandler(ledTimer_Tick);
            ledTimer.Stop();
        }

        /// <summary>
        /// Starts the spinner and queues a recall of the current device scene through SendAction,
        /// using the arguments 2000 and 3. The spinner is cleared later by RefreshPage, when the
        /// device's reply message arrives.
        /// </summary>
        public void PageLoad()
        {
            setRotateStatus(true);
            SendAction.Add(() =>
            {
                CMatrixData.matrixData.sendCMD_recallRPVCurrence(2);
            }, 2000, 3);
            showDevInfo();

            SendAction.Stop();
        }

        /// <summary>
        /// Disables the panels while locked. bottomPanel follows the islock field, which UpdateLock
        /// sets before it calls this method.
        /// </summary>
        public void UILock(bool isLock)
        {
            wcheckPanel.IsEnabled = !isLock;
            devPanel.IsEnabled = !isLock;
            bottomPanel.IsEnabled = !islock;
        }

        /// <summary>
        /// Copies every part of the shared object into the controls. UpdateLock runs after the
        /// check boxes so that islock and the panel state match the latest lockflag_A. The timer is
        /// then restarted and the spinner is cleared.
        /// </summary>
        public void RefreshPage()
        {
            UpdateScreenSaver();
            showDevInfo();
            updateAllChanelCheck();
            updateAllRouteCheck();
            UpdateLock();
            ledTimer.Start();
            setRotateStatus(false);
        }

        /// <summary>
        /// In offline load/save mode (OXLoadSaveOffLine true) the spinner is never touched.
        /// </summary>
        public void setRotateStatus(bool sts)
        {
            System.Diagnostics.Debug.WriteLine("刷新rotateSpin..........");
            if (!MatrixSystemEditor.common.CMatrixData.OXLoadSaveOffLine)
            {
                rotateSpin.IsIndeterminate = sts;//转圈的东西
            }
        }

        public void setTitle(string strt)
        {
            Title = strt;
        }
        /// <summary>
        /// Shows the machine ID as two hex digits and the device ID as four. For example, 10 shows
        /// as "0A" and 300 shows as "012C".
        /// </summary>
        public void ShowAppID_deviceID()
        {
            currentDevice = MatrixSystemEditor.common.CMatrixData.matrixData.rvaDevProvision;
            lbApID.Text = currentDevice.pMachineID.ToString("X2");
            lbDevID.Text = currentDevice.pDeviceID.ToString("X4");
        }

        /// <summary>
        /// Uses BeginInvoke at Background priority, so the timer thread and message handlers can
        /// call this safely. The LED takes the status that gDevStatus reports for the
        /// machine/device pair.
        /// </summary>
        public void showConLed()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() => {

                conLed.LedStatus = CMatrixData.matrixData.gDevStatus(CMatrixData.matrixData.rvaDevProvision.pMachineID, CMatrixData.matrixData.rvaDevProvision.pDeviceID);
            }));
        }

        /// <summary>
        /// The LED is refreshed only while the module reports a connection. The name and IDs are
        /// refreshed every time.
        /// </summary>
        public void showDevInfo()
        {
            if (MatrixSystemEditor.common.CMatrixData.matrixData.rvaDevProvision.isModuleConnect)
            {
                showConLed();
            }

            UpdateDevName();
            ShowAppID_deviceID();
        }

        /// <summary>
        /// Looks up check boxes named ch_cbx0 and upward by name and skips any name that is not
        /// found. Any nonzero flag byte counts as checked.
        /// </summary>
        public void updateAllChanelCheck()
        {
            String checkBoxName = "";
            CheckBox checkItem = null;

            System.Diagnostics.Debug.WriteLine("刷新ChanelCheck..........");

            for (int i = 0; i < commom.IORVC1000.MAX_CH; i++)
            {
                checkBoxName = String.Format("ch_cbx{0}", i);
                checkItem = (CheckBox)this.FindName(checkBoxName);
                if (checkItem != null)
                {
                    byte value = MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.m_ChanControlFlag[i];
                    checkItem.IsChecked = (value > 0);

                    System.Diagnostics.Debug.WriteLine(checkItem.IsChecked + "  " + i);
                }
            }
        }

        /// <summary>
        /// Same approach as the channel boxes, using rout_cbx names and m_RoutingEnableFlag.
        /// </summary>
        public void updateAllRouteCheck()
        {
            String checkBoxName = "";
            CheckBox checkItem = null;
            System.Diagnostics.Debug.WriteLine("刷新RouteCheck..........");
            for (int i = 0; i < commom.IORVC1000.MAX_ROUTE; i++)
            {
                checkBoxName = String.Format("rout_cbx{0}", i);
                checkItem = (CheckBox)this.FindName(checkBoxName);

                if (checkItem != null)
                {
                    byte value = MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.m_RoutingEnableFlag[i];
                    checkItem.IsChecked = (value > 0);
                }
            }
        }

        /// <summary>
        /// A passed name wins. Otherwise the trimmed name from the shared object is used. The name
        /// goes to the optional module, to the text box, and to the search page's entry for this
        /// AppID/DevID.
        /// </summary>
        public void UpdateDevName(string name = null)
        {
            var strname = name ?? CMatrixData.matrixData.m_RVACover.nameofDevice().Trim();
            if (newDeviceModule != null)
            {
                newDeviceModule.DeviceName = strname;
            }
            eDevName.Text = strname;
            // Setting eDevName.Text above does not loop back into the shared object, because
            // TextBox_TextChanged only acts while the box has focus.
            DanteLib.SingleTon<SeachDevicePage>.GetInstance().SetDeviceName(CMatrixData.matrixData.m_RVACover.AppID, CMatrixData.matrixData.m_RVACover.DevID, strname);
        }

        public void UpdateScreenSaver()
        {
            // Only the value 1 checks the box. Any other value leaves it unchecked.
            ScreenSaverCheckBox.IsChecked = MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.IsScreenSaver == 1;
        }

        #region ==界面操作的事件响应==

        /// <summary>
        /// Passes text made only of digits, '.' and '-'. For example, "12-3" passes and "1a" fails.
        /// An empty string has nothing to match, so it passes.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            Regex regex = new Regex("[^0-9.-]+");
            return !regex.IsMatch(text);
        }


        /// <summary>
        /// Asks for confirmation, refuses when no device is connected, then queues the same recall
        /// that PageLoad uses. The reply message refreshes the page.
        /// </summary>
        private void btnLoadFromDevice_Click(object sender, RoutedEventArgs e)
        {
            if(MessageBox.Show(LocalizationXamManager.GetString("LoadParamsName"), LocalizationManager.ResourceManager.GetString("Warning"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (!CMatrixData.isConnected())
                {
                    MessageBox.Show(LocalizationXamManager.GetString("ConnectRemoteName"), LocalizationXamManager.GetString("RVA200Name"), MessageBoxButton.OK);
                    return;
                }

                setRotateStatus(true);
                SendAction.Add(() =>
                {
                    CMatrixData.matrixData.sendCMD_recallRPVCurrence(2);
                }, 2000, 3);

                SendAction.Stop();
            }
        }


        /// <summary>
        /// Loads a preset file into the shared object and, when a device is connected, saves that
        /// preset to it.
        /// </summary>
        private void btnLoadPreFromLocal_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            //打开初始目录
            var initpath = AppDomain.CurrentDomain.BaseDirectory;
            openFileDialog.InitialDirectory = initpath;
            openFileDialog.Filter = MatrixSystemEditor.commom.IORVC1000.FileFilter1;
            openFileDialog.DefaultExt = MatrixSystemEditor.commom.IORVC1000.FileExeName1;
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == true)
            {
                String fileName = openFileDialog.FileName;
                if (File.Exists(fileName))
                {
                    // The file is read as a whole IORVC1000 object. A null result or any AppID
                    // other than 10 is reported as an invalid file.
                    commom.IORVC1000 wssData = CSFileIO.FileIOUtility.ReadFromBinaryFile<MatrixSystemEditor.commom.IORVC1000>(fileName);
                    if (wssData != null && wssData.AppID == 10)
                    {
                        // The preset overwrites the shared object through copy with the argument
                        // 255. If no device is connected, the controls are not refreshed here,
                        // even though the data has changed.
                        MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.copy(wssData, 255);
                        if (MatrixSystemEditor.common.CMatrixData.isConnected())
                        {
                            RefreshPage();
                            setRotateStatus(true);
                            SendAction.Add(() =>
                            {
                                CMatrixData.matrixData.sendCMD_Save_RVC1000Sence(2);
                            }, 2000, 3);
                            SendAction.Stop();
                        }
                    }
                    else
                    {
                        MessageBox.Show(LocalizationXamManager.GetString("InvalidfileName"));//不正确的文件
                    }
                }
            }
        }

        /// <summary>
        /// Refuses to save when isDataSelEmpty reports no selected parameter. Otherwise it writes
        /// the whole shared object to the chosen file, passing false as the third argument.
        /// </summary>
        private void btnSavePresetToLocal_Click(object sender, RoutedEventArgs e)
        {
            if (MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.isDataSelEmpty())
            {
                MessageBox.Show(LocalizationXamManager.GetString("LeastParameterName"));//至少选择一个参数

                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            //打开初始目录
            var initpath = AppDomain.CurrentDomain.BaseDirectory;
            saveFileDialog.InitialDirectory = initpath;
            saveFileDialog.Filter = MatrixSystemEditor.commom.IORVC1000.FileFilter1;
            saveFileDialog.DefaultExt = MatrixSystemEditor.commom.IORVC1000.FileExeName1;
            saveFileDialog.RestoreDirectory = true;

            if (saveFileDialog.ShowDialog() == true)
            {
                String fileName = saveFileDialog.FileName;
                CSFileIO.FileIOUtility.WriteToBinaryFile<MatrixSystemEditor.commom.IORVC1000>(fileName, MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover, false);
            }
        }


        /// <summary>
        /// Same empty-selection guard as the local save. It then confirms, checks the connection
        /// and queues a scene save of the current shared object.
        /// </summary>
        private void btnSaveToDevice_Click(object sender, RoutedEventArgs e)
        {
            if (MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.isDataSelEmpty())
            {
                MessageBox.Show(LocalizationXamManager.GetString("LeastParameterName"));//至少选择一个参数

                return;
            }

            if(MessageBox.Show(LocalizationXamManager.GetString("SaveParameterName"), LocalizationManager.ResourceManager.GetString("Warning"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (!CMatrixData.isConnected())
                {
                    MessageBox.Show(LocalizationXamManager.GetString("ConnectRemoteName"), LocalizationXamManager.GetString("RVA200Name"), MessageBoxButton.OK);
                    return;
                }
                setRotateStatus(true);
                SendAction.Add(() =>
                {
                    CMatrixData.matrixData.sendCMD_Save_RVC1000Sence(2);
                }, 2000, 3);

                SendAction.Stop();
            
            
            }
            
        }

        /// <summary>
        /// The Tag holds the channel index. Channels form two groups, 0–11 and 12–23. A group may
        /// not end up with all of its channels off.
        /// </summary>
        private void chanel_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chkbox = sender as CheckBox;
            Int32 controlObjectIndex = Int32.Parse(chkbox.Tag.ToString());
            bool? isCheck = chkbox.IsChecked;
            byte val = 0;
            if (isCheck == true)
            {
                val = 1;
            }
            else
            {
                val = 0;
            }

            // Counts the other channels in the clicked box's group whose flag is 0. If all 11 are
            // off, the clicked channel is forced back on. For example, unchecking channel 5 while
            // channels 0–4 and 6–11 are all 0 gives emptyCount 11, so box 5 is re-checked and its
            // flag is set to 1.
            int emptyCount = 0;
            int i = 0;
            int j = 12;
            int all =11;
            if(controlObjectIndex >= 12)
            {
                i = 12;
                j = 24;
                all = 11;
            }

            for (int ch = i; ch < j; ch++)
            {
                if ((ch != controlObjectIndex) && (MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.m_ChanControlFlag[ch] == 0))
                {
                    emptyCount += 1;
                }
            }

            if(emptyCount == all)
            {
                chkbox.IsChecked = true;
                MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.m_ChanControlFlag[controlObjectIndex] = 1;

            }
            else
            {
                MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.m_ChanControlFlag[controlObjectIndex] = val;
            }


            System.Diagnostics.Debug.WriteLine("checkbox  value is  "+ val);
        }

        /// <summary>
        /// The connection is checked before SetDefault runs, so defaults are never applied to the
        /// shared object while offline. After the reset, the defaults are queued to the device as a
        /// scene save.
        /// </summary>
        private void DefaultClick(object sender, RoutedEventArgs e)
        {
            var rva200 = LocalizationXamManager.GetString("RVA200Name");
            if (MessageBox.Show(LocalizationXamManager.GetString("ResetParamsName"), LocalizationManager.ResourceManager.GetString("Warning"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (!CMatrixData.isConnected())
                {
                    MessageBox.Show(LocalizationXamManager.GetString("ConnectRemoteName"), rva200, MessageBoxButton.OK);
                    return;
                }
                setRotateStatus(true);
                CMatrixData.matrixData.m_RVACover.SetDefault(rva200);
                SendAction.Add(() =>
                {
                    CMatrixData.matrixData.sendCMD_Save_RVC1000Sence(2);
                }, 2000, 3);
                SendAction.Stop();
            }
        }

        /// <summary>
        /// Listens for the RVAGUIClass message. The handler is attached on every call, so calling
        /// this again adds another subscription.
        /// </summary>
        private void initialMSGWindow()
        {
            if (m_MsgRecver == null)
            {
                m_MsgRecver = new MessageReceiver(MatrixCMD.RVAGUIClass, null);
            }

            m_MsgRecver.WndProc += new EventHandler<MessageEventArgs>(WindowMsg_recevierWndProc);
            System.Diagnostics.Debug.WriteLine("RVA200 window initial now....");
        }

        /// <summary>
        /// Runs on a thread-pool thread and posts its work to the dispatcher. showConLed queues its
        /// own Background update, so the LED changes after this action has slept 80 ms and sent the
        /// ACK.
        /// </summary>
        private void ledTimer_Tick(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.InvokeAsync(new Action(() =>
            {
                showConLed();
                System.Threading.Thread.Sleep(80);
                MatrixSystemEditor.common.CMatrixData.matrixData.sendCMD_ACK();
            }));
        }

        /// <summary>
        /// Handles lock and unlock through the four one-character boxes psw0–psw3.
        /// </summary>
        private void lockClick()
        {
            //验证密码
            for (int i = 0; i < 4; i++)
            {
                PasswordBox psw = (PasswordBox)this.FindName(string.Format("psw{0}", i));
                if (psw.Password == "" || psw.Password == null)
                {
                    // When a box is empty, the message chosen depends on state. A stored code
                    // whose four bytes are all 48 while unlocked gets a different warning from the
                    // plain "empty" one.
                    if (MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.Firstpassword_A[0] == 48 && MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.Firstpassword_A[1] == 48 && MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.Firstpassword_A[2] == 48 && MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.Firstpassword_A[3] == 48 && islock == false)
                    {
                        MessageBox.Show(LocalizationManager.ResourceManager.GetString("PasswordEmptyANDUnlock"), LocalizationManager.ResourceManager.GetString("Warning"));
                    }
                    else
                        MessageBox.Show(LocalizationManager.ResourceManager.GetString("Passwordempty"), LocalizationManager.ResourceManager.GetString("Warning"));
                    return;
                }
                else if (islock == true && Convert.ToInt16(psw.Password[0]) != MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.Firstpassword_A[i])
                {
                    // Only while locked is the entry checked against the stored code. When
                    // unlocked, any four filled boxes set the new password.
                    MessageBox.Show(LocalizationManager.ResourceManager.GetString("Wrongpassword"), LocalizationManager.ResourceManager.GetString("Warning"));
                    return;
                }
            }
            // A lock request sets lockflag_A to 1 and an unlock request sets it to 0. The entered
            // characters become the new password_A in either case.
            if (islock == true)
            {
                MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.lockflag_A = 0;
            }
            else
            {
                MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.lockflag_A = 1;
            }
            // Joins the four box texts and converts them with Encoding.Default, so the number of
            // bytes depends on what the boxes hold.
            MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.password_A = Encoding.Default.GetBytes(psw0.Password.ToString() + psw1.Password.ToString() + psw2.Password.ToString() + psw3.Password.ToString());
            // Offline, the UI is updated straight away. Online, the new lock state is saved to the
            // device and then recalled, and the recall's reply runs RefreshPage, which calls
            // UpdateLock.
            if (!CMatrixData.isConnected())
            {
                //update ui
                UpdateLock();
            }
            else
            {
                setRotateStatus(true);
                CMatrixData.matrixData.m_RVACover.IsChangelanguage_A = 1;
                CMatrixData.matrixData.sendCMD_Save_RVC1000Sence(2);
                CMatrixData.matrixData.sendCMD_recallRPVCurrence(2);
            }
            //清空passwordbox
            psw0.Password = "";
            psw1.Password = "";
            psw2.Password = "";
            psw3.Password = "";
        }

        /// <summary>
        /// Filters key presses in the password boxes, submits on Return, and moves back through the
        /// boxes on Backspace.
        /// </summary>
        private void psw_KeyDown(object sender, KeyEventArgs e)
        {
            PasswordBox pbox = sender as PasswordBox;
            if (pbox == null)
            {
                return;
            }

            // Holding Shift blocks every key. Otherwise only digits, letters, Delete, Back, Tab
            // and Return pass the first filter.
            bool isShiftKeyDown = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            if (isShiftKeyDown)
                e.Handled = true;
            else if ((e.Key < Key.D0 || e.Key > Key.D9) &&
              (e.Key < Key.NumPad0 || e.Key > Key.NumPad9) &&
              (e.Key < Key.A || e.Key > Key.Z) &&
              e.Key != Key.Delete && e.Key != Key.Back && e.Key != Key.Tab && e.Key != Key.Return)
            {
                e.Handled = true;
            }
            // Return submits the entry, even from a box that is not the last one.
            if(e.Key == Key.Return)
            {   
                lockClick();
            }

            // Only digits, letters, Back and Delete are counted here. Tab and Return are therefore
            // marked handled by the final check as well.
            bool isAlphabeticOrNumeric = false;
            for (int i = 0; i < 10; ++i)
            {
                if (e.Key == Key.NumPad0 + i ||
                    e.Key == Key.D0 + i)
                {
                    isAlphabeticOrNumeric = true;
                    break;
                }
            }

            for (int i = 0; i < 26; ++i)
            {
                if (e.Key == Key.A + i)
                {
                    isAlphabeticOrNumeric = true;
                    break;
                }
            }

            if (e.Key == Key.Back || e.Key == Key.Delete)
                isAlphabeticOrNumeric = true;

            int indexPW = Int32.Parse(pbox.Tag.ToString());
            // Backspace in an empty box clears the previous box, focuses it and consumes the key.
            // In box 0 it only clears that box.
            if (e.Key == Key.Back && pbox.Password == "")
            {
                if (indexPW != 0)
                {
                    PasswordBox PrePW = (PasswordBox)this.FindName("psw" + (indexPW - 1).ToString());
                    PrePW.Password = "";
                    PrePW.Focus();
                    PrePW.SelectAll();
                    isAlphabeticOrNumeric = false;

                } else
                    pbox.Password = "";

            }

            if (!isAlphabeticOrNumeric)
                e.Handled = true;
        }

        /// <summary>
        /// Cancels any paste that is not string data, and any string that contains a character
        /// other than a digit, '.' or '-'.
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
        /// Advances focus as each box fills and checks the entry once the last box (index 3)
        /// changes.
        /// </summary>
        private void psw_TextChanged(object sender, RoutedEventArgs e)
        {

            // TextChanged can fire while the page is still building, and FindName lookups would
            // not be reliable then.
            if (!this.IsLoaded)
                return;

            //使用shift 切换input method的时候自动清空
            PasswordBox pbox = sender as PasswordBox;
            int myIndex = Int32.Parse(pbox.Tag.ToString());


            // A held Shift key clears the box, so characters typed while switching input method
            // are dropped.
            bool isButtonEvent = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            if (isButtonEvent)
            {
                pbox.Clear();
            }


            // Boxes 0–2 move focus to the next box as soon as they hold text.
            if (myIndex != (4 - 1))
            {
                if (pbox.Password != "")
                {
                    PasswordBox psw = (PasswordBox)this.FindName(string.Format("psw{0}", myIndex + 1));
                    psw.Focus();
                    psw.SelectAll();
                }
            }
            // While unlocked, a stored code whose four bytes are all 48 is treated as having no
            // previous password, so no check runs.
            if (islock == false && myIndex == (4 - 1))
            {
                int count = 0;
                for (int i = 0; i < 4; i++) { if (MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.Firstpassword_A[i] == 48) { count++; } }
                if (count == 4)
                {
                    return;
                }
                //验证上次密码
                for (int i = 0; i < 4; i++)
                {
                    PasswordBox psw = (PasswordBox)this.FindName(string.Format("psw{0}", i));
                    if (psw.Password == "")
                    {
                        return;
                    }
                    // A box passes when its character code equals the stored byte at that
                    // position. On the first mismatch all four boxes are
                    // cleared. The loop still continues, and the boxes are now empty, so later
                    // positions do not pass the code check.
                    if (Convert.ToInt16(psw.Password[0]) != MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.Firstpassword_A[i])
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
            // While locked, the same per-box comparison runs against the stored code. A mismatch
            // clears all four boxes and returns focus to psw0.
            if (islock == true && myIndex == (4 - 1))
            {
                for (int i = 0; i < 4; i++)
                {
                    PasswordBox psw = (PasswordBox)this.FindName(string.Format("psw{0}", i));
                    if (psw.Password == "")
                    {
                        return;
                    }
                    if (Convert.ToInt16(psw.Password[0]) != MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.Firstpassword_A[i])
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
        /// Unlike the channel flags, routing flags have no minimum rule. Any routing box may be
        /// turned off.
        /// </summary>
        private void Route_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chkbox = sender as CheckBox;
            Int32 controlObjectIndex = Int32.Parse(chkbox.Tag.ToString());
            bool? isCheck = chkbox.IsChecked;
            byte val = 0;
            if (isCheck == true)
            {
                val = 1;
            }
            else
            {
                val = 0;
            }
            MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.m_RoutingEnableFlag[controlObjectIndex] = val;
        }

        /// <summary>
        /// The lock button and Return in a password box share the same handler.
        /// </summary>
        private void RVC1000lockbtn_Click(object sender, RoutedEventArgs e)
        {
            lockClick();
        }

        /// <summary>
        /// Stores 1 for checked and 0 otherwise. A null IsChecked also gives 0.
        /// </summary>
        private void ScreenSaver_Click(object sender, RoutedEventArgs e)
        {
            var chkbox = sender as CheckBox;
            bool? isCheck = chkbox.IsChecked;
            byte val = 0;
            if (isCheck == true)
            {
                val = 1;
            }
            else
            {
                val = 0;
            }
            MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.IsScreenSaver = val;
        }

        /// <summary>
        /// Clearing the box raises TextChanged, which stores an empty name if the box has focus.
        /// </summary>
        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TextBox tmpbox = sender as TextBox;
            tmpbox.Clear();
        }

        /// <summary>
        /// Only edits made while the box has focus reach the shared object. This keeps programmatic
        /// updates from writing back.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox changedTextbox = (sender as TextBox);

            // The text is read before inputCheckValid16 runs, so the stored name is the text as it
            // was before that call.
            var targetText = changedTextbox.Text;

            if (!changedTextbox.IsFocused)
                return;

            MatrixSystemEditor.common.LConst.inputCheckValid16(changedTextbox);

            MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.setDevName(targetText);
            // Only a local device refreshes the name display and the IDs at once.
            if (MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.IsLocalDevice)
            {
                UpdateDevName(targetText);
                ShowAppID_deviceID();
            }
        }

        /// <summary>
        /// Both branches copy the first four bytes of password_A into Firstpassword_A, so later
        /// entry checks compare against the latest saved password. A lockflag_A of 0 means
        /// unlocked. Any other value locks the panels and dims them to 0.6 opacity.
        /// </summary>
        private void UpdateLock()
        {
            if (MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.lockflag_A == 0)
            {
                System.Array.Copy(MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.password_A, MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.Firstpassword_A, 4);
                lockbtn.Content = LocalizationManager.ResourceManager.GetString("Lock");
                wcheckPanel.Opacity = 1;
                devPanel.Opacity = 1;
                islock = false;
            }
            else
            {
                System.Array.Copy(MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.password_A, MatrixSystemEditor.common.CMatrixData.matrixData.m_RVACover.Firstpassword_A, 4);
                lockbtn.Content = LocalizationManager.ResourceManager.GetString("Unlock");
                islock = true;
                wcheckPanel.Opacity = 0.6;
                devPanel.Opacity = 0.6;
            }
            UILock(islock);
        }

        /// <summary>
        /// Starts LED polling and allows name and status messages to update the page.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ledTimer.Start();
            pageActive = true;
        }
        #endregion

        #region ==信息窗口收到命令时的响应==

        private void WindowMsg_recevierWndProc(object sender, MessageEventArgs e)
        {
            // Only message RVAGUIClass is handled. Its lParam points to a COPYDATASTRUCT whose preWph
            // selects the reply kind.
            if (e.Message == MatrixCMD.RVAGUIClass) //0x500
            {
                // Copies the structure that lParam points to into a managed COPYDATASTRUCT, so
                // that its preWph field can be switched on.
                ackStatus = 0;
                COPYDATASTRUCT mystr = new COPYDATASTRUCT();
                Type mytype = mystr.GetType();
                mystr = (COPYDATASTRUCT)Marshal.PtrToStructure(e.lParam, mytype);


                System.Diagnostics.Debug.WriteLine("音量界面接收MSG " + mystr.preWph);
                switch (mystr.preWph)
                {
                    // Both parameter and current-scene replies refresh the whole page. This is
                    // also what ends the spinner that a load or save started.
                    case (int)MatrixCMD.CUCMD.Q_U_RVC1000Parameter:
                    case (int)MatrixCMD.CUCMD.C_O_RVC1000ReceiveCurrnece:
                        {
                            System.Diagnostics.Debug.WriteLine("rvc msg current sence receive now.....................");
                            RefreshPage();
                        }
                        break;
                    // Name and status notifications are acted on only while the page is loaded.
                    case (int)MatrixCMD.OSSPECIALCMD.OS_M_DevNmaeUpdateREQ:
                        {
                            if (pageActive)
                            {
                                showDevInfo();
                            }
                        }
                        break;
                    case (int)MatrixCMD.OSSPECIALCMD.OS_O_DevStatusNotifyInd:
                        {
                            if (pageActive)
                            {
                                showConLed();
                            }
                        }
                        break;
                }

                // Any RVAGUIClass message, whatever its kind, calls SendAction.Stop.
                MatrixSystemEditor.common.SendAction.Stop();

            }
        }
        #endregion

        private void eDevName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            
        }

        /// <summary>
        /// Stops LED polling and ACKs while the page is not shown. Name and status messages are
        /// then ignored until the page loads again.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ledTimer.Stop();
            pageActive = false;
        }
    }
}
