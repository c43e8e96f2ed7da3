/*
 * Drives the settings page for a remote volume controller whose state lives in the shared model
 * CMatrixData.matrixData.m_RVCover. Check boxes, password boxes and the name box write straight
 * into that model, and the load, save and lock actions send it to the device or ask the device for
 * it. Replies come back as window messages from a service process through a MessageReceiver. A
 * current-scene or parameter reply calls RefreshPage, which copies the model back into the
 * controls, stops the spinner and the 2-second recall polling, and starts the 2-second connection
 * LED timer. Loading the page starts the polling and LED timer, and unloading stops both and
 * clears pageActive, which gates the name and status messages.
 */
using CommLibrary;
using DanteLib;
using Lib.Controls;
using MatrixSystemEditor.common;
using MatrixSystemEditor.commom;
using MatrixSystemEditor.Controls;
using MatrixSystemEditor.PaageLeveI;
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CSFileIO;
using System.Timers;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Diagnostics;
using WPFLocalization;

namespace MatrixSystemEditor.PageLeveII {
  /// <summary>
  /// Interaction logic for RemoteVolumeControlSettingPage.xaml
  /// </summary>
  public partial class RemoteVolumeControlSettingPage : Page {
    /// <summary>
    /// Reset to 0 each time a message of the page's class arrives; nothing else on this page reads
    /// it.
    /// </summary>
    public int ackStatus;
    public CMatrixData.DevNamInfo currentRVCDevice;
    public NewDeviceModule newDeviceModule;
    /// <summary>
    /// Cached by ShowAppID_deviceID from the model's rvcDevProvision each time the IDs are shown.
    /// </summary>
    private DeviceProvision currentDevice;
    /// <summary>
    /// Mirrors the model's lockflag_C, set only by UpdateLock; it selects between locking and
    /// unlocking in lockClick and the password checks.
    /// </summary>
    private bool islock = false;
    //系统还未发出指令，为了将界面与上次发出同步采用的接力模拟
    private DispatcherTimer recallListenTimer = new DispatcherTimer();
    /// <summary>
    /// A System.Timers.Timer, so its Elapsed handler runs off the UI thread and has to marshal to
    /// the Dispatcher.
    /// </summary>
    private Timer ledTimer;
    /// <summary>
    /// Hooks this page to the service process's window messages of class MatrixCMD.RVCUIClass; set
    /// up once in the constructor.
    /// </summary>
    private MessageReceiver m_MsgRecver;
    /// <summary>
    /// Set by Window_Loaded and cleared by Page_Unloaded; device-name and status messages are
    /// ignored while it is false.
    /// </summary>
    public bool pageActive = false;

    /// <summary>
    /// Builds the controls, registers for service messages and wires the recall timer, then creates
    /// the LED timer with a 2000 ms period but leaves it stopped until the page loads or refreshes.
    /// </summary>
    public RemoteVolumeControlSettingPage() {
      InitializeComponent();
      initialMSGWindow();
      InitTimer();
      if (ledTimer == null) {
        ledTimer = new Timer(2000);
      }
      ledTimer.Elapsed += ledTimer_Tick;
      ledTimer.Stop();
    }

    /// <summary>
    /// Called from RefreshPage once a reply has arrived, so the 2-second recall requests stop only
    /// when the device has answered.
    /// </summary>
    public void EndRecall() {
      setRotateStatus(false);
      recallListenTimer.Stop();
    }

    /// <summary>
    /// Disabling a panel disables every child control, so the channel boxes and device fields
    /// cannot be edited while locked.
    /// </summary>
    public void UILock(bool isLock) {
      wcheckPanel.IsEnabled = !isLock;
      devPanel.IsEnabled = !isLock;
      bottomPanel.IsEnabled = !islock;
    }

    /// <summary>
    /// Starts polling and shows the IDs, but unlike Window_Loaded it does not start the LED timer
    /// or set pageActive.
    /// </summary>
    public void PageLoad() {
      StartRecall();
      showDevInfo();
    }

    /// <summary>
    /// Runs after a device reply: first every control is reloaded from m_RVCover, then the lock
    /// state is applied, and only after that are the spinner and recall polling stopped and the LED
    /// polling started.
    /// </summary>
    public void RefreshPage() {
      UpdateScreenSaver();
      showDevInfo();
      setRotateStatus(false);
      updateAllChanelCheck();
      updateAllRouteCheck();
      UpdateLock();
      EndRecall();
      ledTimer.Start();
    }

    /// <summary>
    /// The spinner is left untouched while OXLoadSaveOffLine is set, so calls made in that mode
    /// have no visible effect.
    /// </summary>
    public void setRotateStatus(bool sts) {
      Debug.WriteLine("刷新rotateSpin..........");
      if (!CMatrixData.OXLoadSaveOffLine)
        rotateSpin.IsIndeterminate = sts;
    }

    public void setTitle(string strt) {
      this.Title = strt;
    }

    // 显示 AppID和DevID
    public void ShowAppID_deviceID() {
      // Formats the IDs as upper-case hex padded to 2 and 4 digits, for example a machine ID of 10
      // shows as 0A and a device ID of 31 as 001F.
      currentDevice = CMatrixData.matrixData.rvcDevProvision;
      lbApID.Text = currentDevice.pMachineID.ToString("X2");
      lbDevID.Text = currentDevice.pDeviceID.ToString("X4");
    }

    public void showConLed() {
      // Posted at Background priority, so the LED is updated after pending UI work and may be
      // called from any thread.
      this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.ThreadStart(()=> {
        conLed.LedStatus = CMatrixData.matrixData.gDevStatus(CMatrixData.matrixData.rvcDevProvision.pMachineID, CMatrixData.matrixData.rvcDevProvision.pDeviceID);
      }));
      
    }
    
    public void showDevInfo() {
      showConLed();
      UpdateDevName();
      ShowAppID_deviceID();
    }

    /// <summary>
    /// Looks up the boxes named ch_cbx0, ch_cbx1 and so on; a missing box is skipped, and any
    /// non-zero flag counts as checked.
    /// </summary>
    public void updateAllChanelCheck() {
      string Controlname = "";
      CheckBox box = null;
      Debug.WriteLine("刷新ChanelCheck..........");
      for (int i = 0; i < IORVC1000.MAX_CH; i++) {
        Controlname = string.Format("ch_cbx{0}", i);
        box = (this.FindName(Controlname) as CheckBox);
        if (box != null) {
          byte ctmp = CMatrixData.matrixData.m_RVCover.m_ChanControlFlag[i];
          box.IsChecked = (ctmp > 0);
          Debug.WriteLine($"{box.IsChecked}  {i}");
        }
      }
    }

    /// <summary>
    /// Same pattern as the channel boxes, using rout_cbx{i} and m_RoutingEnableFlag.
    /// </summary>
    public void updateAllRouteCheck() {
      string Controlname = "";
      CheckBox box = null;
      Debug.WriteLine("刷新RouteCheck..........");
      for (int i = 0; i < IORVC1000.MAX_ROUTE; i++) {
        Controlname = string.Format("rout_cbx{0}", i);
        box = (this.FindName(Controlname) as CheckBox);
        if (box != null) {
          byte ctmp = CMatrixData.matrixData.m_RVCover.m_RoutingEnableFlag[i];
          box.IsChecked = (ctmp > 0);
        }
      }
    }

    /// <summary>
    /// With no argument the name comes from the model, trimmed; the same name is pushed to the
    /// optional device module, the text box and the search page entry keyed by AppID and DevID.
    /// </summary>
    public void UpdateDevName(string name=null) {
      string nn = name != null ? name : CMatrixData.matrixData.m_RVCover.nameofDevice().Trim();
      if (newDeviceModule != null) {
        newDeviceModule.DeviceName = nn;
      }

      eDevName.Text = nn;
      SingleTon<SeachDevicePage>.GetInstance().SetDeviceName(CMatrixData.matrixData.m_RVCover.AppID, CMatrixData.matrixData.m_RVCover.DevID, nn);
    }

    public void UpdateScreenSaver() {
      // Checked only for the exact value 1; any other value leaves the box unchecked.
      ScreenSaverCheckBox.IsChecked = (CMatrixData.matrixData.m_RVCover.IsScreenSaver == 1);
    }

    /// <summary>
    /// Rejects text holding anything but digits, dots or minus signs, for example "12-3" passes
    /// while "12a" fails.
    /// </summary>
    private static bool IsTextAllowed(string text) {
      Regex regex = new Regex("[^0-9.-]+");
      return !regex.IsMatch(text);
    }

    /// <summary>
    /// After confirmation and a connection check, shows the spinner and hands the recall request to
    /// SendAction; the reply arrives through WindowMsg_recevierWndProc, which refreshes the page
    /// and stops the spinner.
    /// </summary>
    private void btnLoadFromDevice_Click(object sender, RoutedEventArgs e) {
      if (MessageBox.Show(LocalizationXamManager.GetString("LoadParamsName"), LocalizationManager.ResourceManager.GetString("Warning"), MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
        if (!CMatrixData.isConnected()) {
          MessageBox.Show(LocalizationXamManager.GetString("ConnectRemoteName"), LocalizationXamManager.GetString("RVC1000Name"), MessageBoxButton.OK);
        } else {
          setRotateStatus(true);
          SendAction.Add(() => {
            CMatrixData.matrixData.sendCMD_recallRPVCurrence(1);//发送获取当前面板数据命令
          }, 2000, 3);
        }
      }
    }

    private void btnLoadPreFromLocal_Click(object sender, RoutedEventArgs e) {
      OpenFileDialog fileDlg = new OpenFileDialog();
      string dir = AppDomain.CurrentDomain.BaseDirectory;
      fileDlg.InitialDirectory = dir;
      fileDlg.Filter = IORVC1000.FileFilter;
      fileDlg.DefaultExt = IORVC1000.FileExeName;// Default file extension
      fileDlg.RestoreDirectory = true;

      // Show open file dialog box
      bool? result = fileDlg.ShowDialog();
      if (result == true) {
        // Load document
        string fileName = fileDlg.FileName;
        // A path that no longer exists is ignored without a message.
        if (File.Exists(fileName)) {
          IORVC1000 loadData = FileIOUtility.ReadFromBinaryFile<IORVC1000>(fileName);
          // Only files that deserialize and carry AppID 0x09 are accepted; anything else shows the
          // invalid-file message.
          if (loadData != null && loadData.AppID == 0x09) {
            CMatrixData.matrixData.m_RVCover.copy(loadData, 255);
            // When not connected the model is replaced but the page is not refreshed here.
            if (CMatrixData.isConnected()) {
              setRotateStatus(true);
              RefreshPage();
              SendAction.Add(() => {
                CMatrixData.matrixData.sendCMD_Save_RVC1000Sence(1);
              }, 2000, 3);
            }
          } else {
            MessageBox.Show(LocalizationXamManager.GetString("InvalidfileName"));
          }
        }
      }
    }

    /// <summary>
    /// The defaults are written into the model first and then sent with the save command; the
    /// controls update when the device's reply triggers RefreshPage.
    /// </summary>
    private void btnSaveDefault_Click(object sender, RoutedEventArgs e) {
      string tiletmp = LocalizationXamManager.GetString("RVC1000Name");
      if (MessageBox.Show(LocalizationXamManager.GetString("ResetParamsName"), LocalizationManager.ResourceManager.GetString("Warning"), MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
        if (!CMatrixData.isConnected()) {
          MessageBox.Show(LocalizationXamManager.GetString("ConnectRemoteName"), tiletmp, MessageBoxButton.OK);
        } else {
          setRotateStatus(true);
          //还原出厂默认设置
          CMatrixData.matrixData.m_RVCover.SetDefault(tiletmp);
          SendAction.Add(() => {
            CMatrixData.matrixData.sendCMD_Save_RVC1000Sence(1);//发送保存面板数据命令
          }, 2000, 3);
        }
      }
    }

    private void btnSavePresetToLocal_Click(object sender, RoutedEventArgs e) {
      // Refuses to save when isDataSelEmpty reports the selections and volume data as empty,
      // before any dialog is shown.
      if (CMatrixData.matrixData.m_RVCover.isDataSelEmpty()) {//选项框和音量设置不能全部为0
        MessageBox.Show(LocalizationXamManager.GetString("LeastParameterName"));
        return;
      }

      SaveFileDialog fileDlg = new SaveFileDialog();
      string dir = AppDomain.CurrentDomain.BaseDirectory;
      fileDlg.InitialDirectory = dir;
      fileDlg.Filter = IORVC1000.FileFilter;
      fileDlg.DefaultExt = IORVC1000.FileExeName;// Default file extension
      fileDlg.RestoreDirectory = true;

      // Show save file dialog box
      bool? result = fileDlg.ShowDialog();
      if (result == true) {
        // Save document
        string fileName = fileDlg.FileName;
        // Serializes the whole m_RVCover model to the chosen path.
        FileIOUtility.WriteToBinaryFile<IORVC1000>(fileName, CMatrixData.matrixData.m_RVCover, false);
      }
    }

    private void btnSaveToDevice_Click(object sender, RoutedEventArgs e) {
      if (CMatrixData.matrixData.m_RVCover.isDataSelEmpty()) {//选项框和音量设置不能全部为0
        MessageBox.Show(LocalizationXamManager.GetString("LeastParameterName"));
        return;
      }

      if (MessageBox.Show(LocalizationXamManager.GetString("SaveParameterName"), LocalizationManager.ResourceManager.GetString("Warning"), MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
        if (!CMatrixData.isConnected()) {
          MessageBox.Show(LocalizationXamManager.GetString("ConnectRemoteName"), LocalizationXamManager.GetString("RVC1000Name"), MessageBoxButton.OK);
        } else {
          setRotateStatus(true);
          SendAction.Add(() => {
            CMatrixData.matrixData.sendCMD_Save_RVC1000Sence(1);//发送保存面板数据命令
          }, 2000, 3);
        }
      }
    }

    /// <summary>
    /// The box's Tag holds its channel index, and the new state is written into m_ChanControlFlag
    /// at that index.
    /// </summary>
    private void chanel_CheckBox_Click(object sender, RoutedEventArgs e) {
      CheckBox box = sender as CheckBox;
      int n = int.Parse(box.Tag.ToString());
      bool ? iselect = box.IsChecked;
      byte ctkg = 0x00;
      if (iselect == true) ctkg = 0x01;
      else ctkg = 0x00;

      //n<12的侧，另一侧和为12
      //n>=12的侧,另一侧和为12
      int i = 0;
      // Channels form two groups of twelve, 0 to 11 and 12 to 23; the loop counts how many other
      // channels in the clicked box's group are off.
      int s = 0;
      int MAX = 11;
      if (n < 12) { s = 0; MAX = 12; } else { s = 12; MAX = 24; }
      for (int tn = s; tn < MAX; tn++) {
        if (tn != n) {
          if (CMatrixData.matrixData.m_RVCover.m_ChanControlFlag[tn] == 0)
            i++;
        }
      }
      // If all 11 others are off, the click is overridden so a group never ends with every channel
      // off; for example unchecking channel 5 while 0 to 4 and 6 to 11 are off re-checks box 5 and
      // keeps its flag at 1.
      if (i==11) {
        //此处判断是为了全表头开启
        box.IsChecked = true;
        CMatrixData.matrixData.m_RVCover.m_ChanControlFlag[n] = 0x01;
      } else {
        CMatrixData.matrixData.m_RVCover.m_ChanControlFlag[n] = ctkg;
      }
      Debug.WriteLine("checkbox  value is  " + ctkg);
    }

    private void initialMSGWindow() {
      if (m_MsgRecver == null) {
        m_MsgRecver = new MessageReceiver(MatrixCMD.RVCUIClass, null);
      }
      m_MsgRecver.WndProc += WindowMsg_recevierWndProc;
      Debug.WriteLine("RVC1000 window initial now....");
    }

    private void InitTimer() {
      if (recallListenTimer == null) {
        recallListenTimer = new DispatcherTimer();
      }

      // Interval of 2 seconds, so a recall request goes out every 2 seconds while the timer runs.
      recallListenTimer.Interval = new TimeSpan(0, 0, 0, 2); //两秒触发一次
      recallListenTimer.Tick += new EventHandler(recallListenTimer_Tick);
    }

    private void ledTimer_Tick(object sender, ElapsedEventArgs e) {
      // Runs on the UI thread; the 80 ms sleep and the ACK send happen before the
      // Background-priority LED update posted by showConLed.
      this.Dispatcher.InvokeAsync(()=> {
        showConLed();
        System.Threading.Thread.Sleep(80);
        CMatrixData.matrixData.sendCMD_ACK();
      });
    }

    /// <summary>
    /// All four boxes must be filled. When locked, each box must equal the stored character at its
    /// position.
    /// </summary>
    private void lockClick() {
      // Checks psw0 to psw3 in order and stops at the first problem, showing one message and
      // leaving the lock state unchanged.
      for (int i = 0; i <4; i++) {
        PasswordBox Passwordfind = this.FindName(string.Format("psw{0}", i)) as PasswordBox;

        if (Passwordfind.Password == "" || Passwordfind.Password == null) {
          // When the stored first password is four '0' characters and the page is unlocked, a
          // different empty-box message is shown.
          if (CMatrixData.matrixData.m_RVCover.Firstpassword_C[0] == '0' && CMatrixData.matrixData.m_RVCover.Firstpassword_C[1] == '0' && CMatrixData.matrixData.m_RVCover.Firstpassword_C[2] == '0' && CMatrixData.matrixData.m_RVCover.Firstpassword_C[3] == '0'&&!islock) {
            MessageBox.Show(LocalizationManager.ResourceManager.GetString("PasswordEmptyANDUnlock"), LocalizationManager.ResourceManager.GetString("Warning"));
            return;
          }
          MessageBox.Show(LocalizationManager.ResourceManager.GetString("Passwordempty"), LocalizationManager.ResourceManager.GetString("Warning"));
          return;
        }
        // Only the first character of each box is compared, by its character code against the
        // stored byte at the same position.
        if (islock && Convert.ToInt16(Passwordfind.Password[0]) != CMatrixData.matrixData.m_RVCover.Firstpassword_C[i]) {

          MessageBox.Show(LocalizationManager.ResourceManager.GetString("Wrongpassword"), LocalizationManager.ResourceManager.GetString("Warning"));
          return;
        }
      }
      if (islock) {
        CMatrixData.matrixData.m_RVCover.lockflag_C = 0x00;
      }
      else {
        CMatrixData.matrixData.m_RVCover.lockflag_C = 0x01;
      }
      // The entered characters become the new password bytes whether locking or unlocking, using
      // the system default encoding.
      CMatrixData.matrixData.m_RVCover.password_C = Encoding.Default.GetBytes(psw0.Password.ToString() + psw1.Password.ToString() + psw2.Password.ToString() + psw3.Password.ToString());

      // Offline, UpdateLock applies the new flag at once; connected, the save and recall commands
      // are sent and the page updates when the reply calls RefreshPage.
      if (!CMatrixData.isConnected()) {//pc不连接音控
        UpdateLock();
      } else {
        setRotateStatus(true);
        CMatrixData.matrixData.m_RVCover.IsChangelanguage_C = 1;
        CMatrixData.matrixData.sendCMD_Save_RVC1000Sence(1);//发送保存面板数据命令
        CMatrixData.matrixData.sendCMD_recallRPVCurrence(1);//发送锁命令
      }
      psw0.Password = "";
      psw1.Password = "";
      psw2.Password = "";
      psw3.Password = "";
    }

    /// <summary>
    /// Stopping both timers ends the polling, and clearing pageActive makes later name and status
    /// messages be ignored.
    /// </summary>
    private void Page_Unloaded(object sender, RoutedEventArgs e) {
      EndRecall();
      ledTimer.Stop();
      pageActive = false;
    }

    private void psw_KeyDown(object sender, KeyEventArgs e) {
      Debug.WriteLine((int)e.Key);

      PasswordBox box = sender as PasswordBox;
      if (box == null) {
        return;
      }

      // Any key pressed with Shift is swallowed, so a box only gets unshifted letters and digits.
      bool isShiftKeyDown = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
      if (isShiftKeyDown){
        e.Handled = true;
      }
      else if ((e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9) && (e.Key < Key.A || e.Key > Key.Z)){
        if (e.Key != Key.Delete && e.Key != Key.Back && e.Key != Key.Tab&&e.Key != Key.Return){
          e.Handled = true;
        }
      }

      // Enter runs the same lock or unlock action as the lock button.
      if (e.Key == Key.Return) {
        lockClick();
      }

      // Valid keys are digits, letters, Backspace and Delete; Tab and Enter pass the first filter
      // but are marked handled by the final check because they are not in this set.
      bool isKeyValid = false;
      for (int i = 0; i < 10; i++) {//0~9
        if (e.Key == Key.NumPad0 + i || e.Key == Key.D0 + i) {
          isKeyValid = true;
          break;
        }        
      }
      for (int i = 0; i < 26; i++) {//A~Z
        if (e.Key == Key.A + i) {
          isKeyValid = true;
          break;
        }
      }
      if (e.Key == Key.Back || e.Key == Key.Delete) {//删除键
        isKeyValid = true;
      }

      int tmp = int.Parse(box.Tag.ToString());
      Debug.WriteLine(box.Password);

      // Backspace on an empty box moves focus back to the previous box and clears it, and the key
      // is marked handled so it does not act again there; in the first box it just clears.
      if (e.Key == Key.Back && box.Password == "") {
        if (tmp != 0) {
          PasswordBox psw = this.FindName("psw" + (tmp - 1).ToString()) as PasswordBox;
          psw.Password = "";
          psw.Focus();
          psw.SelectAll();
          isKeyValid = false;
        } else {
          box.Password = "";
        }
      }
      if (!isKeyValid)
        e.Handled = true;
    }

    /// <summary>
    /// Pasting is cancelled for non-text data and for text with characters other than digits, dots
    /// or minus signs.
    /// </summary>
    private void psw_Pasting(object sender, DataObjectPastingEventArgs e) {
      if (e.DataObject.GetDataPresent(typeof(String))) {
        String text = (String)e.DataObject.GetData(typeof(String));
        if (!IsTextAllowed(text)) {
          e.CancelCommand();
        }
      } else {
        e.CancelCommand();
      }
    }

    private void psw_TextChanged(object sender, RoutedEventArgs e) {
      // Ignores changes raised while the page is still loading.
      if (!this.IsLoaded) {
        return;
      }

      //重设密码时进行输入截取
      PasswordBox box = sender as PasswordBox;
      int tag = int.Parse(box.Tag.ToString());
      bool isKeyDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
      if (isKeyDown) {
        box.Clear();
      }

      // Once a box other than the last gets a character, focus moves to the next box with its
      // content selected, so the four boxes fill in order.
      if (tag != 3 && box.Password != "") {
        PasswordBox pswother = this.FindName(string.Format("psw{0}", (tag + 1))) as PasswordBox;
        pswother.Focus();
        pswother.SelectAll();
      }

      // On the last box the entry is checked right away; a stored first password of four '0'
      // characters skips this check when unlocked.
      if (!islock && tag == 3) {
        int k = 0;
        for (int j = 0; j < 4; j++) {
          if (CMatrixData.matrixData.m_RVCover.Firstpassword_C[j] == '0') {
            k++;
          }
        }
        if (k == 4) {
          return;
        }
        for (int i = 0; i < 4; i++) {
          PasswordBox Passwordfind = this.FindName(string.Format("psw{0}", i)) as PasswordBox;
          //没有输入提示
          if (Passwordfind.Password == "") {
            return;
          }
          //密码不正确
          if (Convert.ToInt16(Passwordfind.Password[0]) != CMatrixData.matrixData.m_RVCover.Firstpassword_C[i]) {
            MessageBox.Show("The password is incorrect!");
            psw0.Password = "";
            psw1.Password = "";
            psw2.Password = "";
            psw3.Password = "";
            psw0.Focus();

          }
        }
      }
      // Same immediate check while locked, with no exception for the stored value.
      if (islock && tag == 3) {
        for (int i = 0; i < 4; i++) {
          PasswordBox Passwordfind = this.FindName(string.Format("psw{0}", i)) as PasswordBox;
          //没有输入提示
          if (Passwordfind.Password == "") {
            return;
          }
          //密码不正确
          if (Convert.ToInt16(Passwordfind.Password[0]) != CMatrixData.matrixData.m_RVCover.Firstpassword_C[i]) {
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
    /// Asks the device for its current panel data; the polling repeats every tick until EndRecall
    /// stops it.
    /// </summary>
    private void recallListenTimer_Tick(object sender, EventArgs e) {
      CMatrixData.matrixData.sendCMD_recallRPVCurrence(1);//发送获取当前面板数据命令
    }

    private void Route_CheckBox_Click(object sender, RoutedEventArgs e) {
      CheckBox box = sender as CheckBox;
      int n = int.Parse(box.Tag.ToString());
      bool? iselect = box.IsChecked;
      byte ctkg = 0x00;
      if (iselect == true) ctkg = 0x01;
      else ctkg = 0x00;
      // The box's Tag is the routing index; an indeterminate state is stored as 0.
      CMatrixData.matrixData.m_RVCover.m_RoutingEnableFlag[n] = ctkg;
    }

    private void RVC1000lockbtn_Click(object sender, RoutedEventArgs e) {
      lockClick();
    }

    private void ScreenSaver_Click(object sender, RoutedEventArgs e) {
      CheckBox box = sender as CheckBox;
      bool ? iselect = box.IsChecked;
      byte isL = 0x00;
      if (iselect == true) isL = 0x01;
      else isL = 0x00;
      // Stores 1 for checked and 0 otherwise; the device gets it only on the next save.
      CMatrixData.matrixData.m_RVCover.IsScreenSaver = isL;
    }

    private void StartRecall() {
      setRotateStatus(true);
      recallListenTimer.Start();
    }

    private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
      TextBox eBox = sender as TextBox;
      eBox.Clear();
    }

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
      TextBox eBox = sender as TextBox;
      string tmpStr = eBox.Text;
      // Only typing in the focused box counts, so the text set by UpdateDevName does not loop back
      // into the model.
      if (!eBox.IsFocused) {
        return;
      }
      // The text stored below is the value read before this check ran.
      LConst.inputCheckValid16(eBox);
      CMatrixData.matrixData.m_RVCover.setDevName(tmpStr);
      // For a local device the ID labels and all name displays are refreshed with the typed text.
      if (CMatrixData.matrixData.m_RVCover.IsLocalDevice) {
        ShowAppID_deviceID();
        UpdateDevName(tmpStr);
      }
    }

    private void UpdateLock() {//账户管理页面仅锁定用
      // Both branches copy the first four bytes of password_C into Firstpassword_C, the value the
      // password checks compare against, so password_C must hold at least four bytes.
      if (CMatrixData.matrixData.m_RVCover.lockflag_C==0x00) {
        Array.Copy(CMatrixData.matrixData.m_RVCover.password_C, CMatrixData.matrixData.m_RVCover.Firstpassword_C, 4);
        lockbtn.Content = LocalizationManager.ResourceManager.GetString("Lock");
        islock = false;
        wcheckPanel.Opacity = 1;
        devPanel.Opacity = 1;
      } else {
        Array.Copy(CMatrixData.matrixData.m_RVCover.password_C, CMatrixData.matrixData.m_RVCover.Firstpassword_C, 4);
        lockbtn.Content = LocalizationManager.ResourceManager.GetString("Unlock");
        islock = true;
        // Locked panels are dimmed to 0.6 opacity and disabled through UILock.
        wcheckPanel.Opacity = 0.6;
        devPanel.Opacity = 0.6;
      }
      UILock(islock);
    }

    /// <summary>
    /// Starts recall polling and LED polling, and marks the page active so status and name messages
    /// are handled.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e) {      
      pageActive = true;
      StartRecall();
      ledTimer.Start();
      showDevInfo();
    }

    private void WindowMsg_recevierWndProc(object sender, MessageEventArgs e) {
      if (e.Message == MatrixCMD.RVCUIClass) {
        //处理来自服务进程的消息
        ackStatus = 0;
        COPYDATASTRUCT tcs = new COPYDATASTRUCT();
        Type tcstype = tcs.GetType();
        // The message's lParam points to a COPYDATASTRUCT whose preWph field selects the command
        // handled below.
        tcs = (COPYDATASTRUCT)System.Runtime.InteropServices.Marshal.PtrToStructure(e.lParam, tcstype);
        Debug.WriteLine("音量界面接收MSG " + tcs.preWph);
        switch (tcs.preWph) {
          case (int)MatrixCMD.CUCMD.C_O_RVC1000ReceiveCurrnece:
          case (int)MatrixCMD.CUCMD.Q_U_RVC1000Parameter:
            Debug.WriteLine("rvc msg current sence receive now....................."); 
            // A current-scene or parameter reply reloads the controls from the model and ends the
            // recall polling and spinner.
            RefreshPage();
            break;
          case (int)MatrixCMD.OSSPECIALCMD.OS_M_DevNmaeUpdateREQ:
            if (pageActive) {
              //收到设备名称更新的消息，也要更新设备状态显示
              showDevInfo();
            }
            break;
          case (int)MatrixCMD.OSSPECIALCMD.OS_O_DevStatusNotifyInd:
            if (pageActive) {
              showConLed();//收到设备状态通知信号，刷新状态灯
            }
            break;
        }
        // Any message of this class stops SendAction, including command values not handled in the
        // switch.
        SendAction.Stop();
      }
    }

    private void eDevName_PreviewKeyDown(object sender, KeyEventArgs e) {
      
    }
  }
}
