/*
 * Shows and edits the name and IDs of one remote I/O device stored in the shared
 * CMatrixData.matrixData object. A MessageReceiver listening for RIOUIClass calls Refresh while
 * the page is active, and a 3-second timer updates the connection LED and sends ack commands. A
 * name change goes through setRIO100DevName. When connected, a background task waits one second,
 * submits the change and re-reads device info; offline, the name is redrawn from local data.
 * PageLoad sets pageActive, and Page_Unloaded stops the timer and clears the flag.
 */
using CommLibrary;
using DanteLib;
using Lib.Controls;
using MatrixSystemEditor.common;
using MatrixSystemEditor.Controls;
using MatrixSystemEditor.PaageLeveI;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WPFLocalization;

namespace MatrixSystemEditor.PageLeveII
{
  /// <summary>
  /// RIOConfigPage.xaml 的交互逻辑
  /// </summary>
  public partial class RIOConfigPage : Page
  {
    public RIOConfigPage()
    {
      InitializeComponent();

      if (this.ledTimer == null)
      {
        // System.Timers.Timer raises Elapsed on a thread-pool thread every 3000 ms, so the
        // handler's UI work must go through the Dispatcher, as showConLed does.
        this.ledTimer = new System.Timers.Timer(3000.0);
      }

      this.ledTimer.Elapsed += ledTimer_Tick;
      // The timer stays idle until Window_Loaded or Refresh starts it.
      this.ledTimer.Stop();

      if (m_MsgRecver == null)
      {
        this.m_MsgRecver = new MessageReceiver(common.MatrixCMD.RIOUIClass, null);
      }

      this.m_MsgRecver.WndProc += WindowMsg_recevierWndProc;
    }

    public int ackStatus = 0;
    public NewDeviceModule newDeviceModule;

    private readonly MessageReceiver m_MsgRecver = null;
    private DeviceProvision currentDevice;

    private System.Timers.Timer ledTimer;

    public bool pageActive = false;

    public void PageLoad()
    {
      pageActive = true;
      setRotateStatus(true);
      UpdateDeviceName();

      // Device info is requested three times, 80 ms apart, after a one-second delay, on a worker
      // task so the sleeps do not freeze the UI.
      Task.Factory.StartNew(() =>
      {
        Thread.Sleep(1000);
        CMatrixData.matrixData.sendCMD_ReadDevinfo(CMatrixData.matrixData.rioDevProvision);
        Thread.Sleep(80);
        CMatrixData.matrixData.sendCMD_ReadDevinfo(CMatrixData.matrixData.rioDevProvision);
        Thread.Sleep(80);
        CMatrixData.matrixData.sendCMD_ReadDevinfo(CMatrixData.matrixData.rioDevProvision);
      });

      showConLed();
    }

    public void Refresh()
    {
      UpdateDeviceName();
      UpdateAppIDAndDeviceID();
      showConLed();

      // Refresh runs after device data has arrived, so it restarts polling and turns the busy
      // spinner off.
      ledTimer.Start();
      setRotateStatus(false);
      Thread.Sleep(80);
      setRotateStatus(false);
      Thread.Sleep(80);
      setRotateStatus(false);
    }

    public void setRotateStatus(bool sts)
    {
      // In offline load/save mode the spinner is left as it is.
      if (!CMatrixData.OXLoadSaveOffLine)
      {
        this.rotateSpin.IsIndeterminate = sts;
      }
    }

    public void showConLed()
    {
      // Background priority queues the LED update on the UI thread, so the timer thread can call
      // this too.
      this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
      {
        this.conLed.LedStatus = CMatrixData.matrixData.gDevStatus(CMatrixData.matrixData.m_Rio200Cover.AppID, CMatrixData.matrixData.m_Rio200Cover.DevID);
      }));
    }

    public void UpdateAppIDAndDeviceID()
    {
      this.currentDevice = CMatrixData.matrixData.rioDevProvision;

      // Hex formatting pads to fixed width, for example 10 shows as "0A" for the machine ID and
      // "000A" for the device ID.
      this.lbApID.Text = this.currentDevice.pMachineID.ToString("X2");
      this.lbDevID.Text = this.currentDevice.pDeviceID.ToString("X4");
    }

    private void DefaultClick(object sender, RoutedEventArgs e)
    {
      if (MessageBox.Show(LocalizationManager.ResourceManager.GetString("DefaultSTR"), LocalizationManager.ResourceManager.GetString("Warning"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
      {
        // The localized default name is stored before the connection check, so the offline branch
        // redraws it from local data.
        CMatrixData.matrixData.setRIO100DevName(LocalizationXamManager.GetString("RIO200Name"));

        if (CMatrixData.isConnected())
        {
          setRotateStatus(true);
          Task.Factory.StartNew(() =>
          {
            Thread.Sleep(1000);
            CMDSender.sendMSG_note_ChangeDevName(12, 1);
            CMatrixData.matrixData.sendCMD_submitToChangeRVASDevName(ModuleRVAS.MRIO);
            CMatrixData.matrixData.sendCMD_ReadDevinfo(CMatrixData.matrixData.rioDevProvision);
          });
        }
        else
        {
          UpdateDeviceName();
        }
      }
    }

    private void EDevName_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Only typing in the focused box counts, so setting Text from UpdateDeviceName does not feed
      // back into a new name change.
      if (((TextBox)sender).IsFocused)
      {
        LConst.inputCheckValid16(sender as TextBox);

        // Only a local device gets the name applied on every keystroke; otherwise it waits for
        // Save.
        if (CMatrixData.matrixData.m_Rio200Cover.IsLocalDevice)
        {
          string text = ((TextBox)sender).Text;
          CMatrixData.matrixData.setRIO100DevName(text);

          UpdateDeviceName(text);
        }
      }
    }

    private void ledTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
    {
      // Offline, neither the LED refresh nor the acks are sent.
      if (!CMatrixData.OXLoadSaveOffLine)
      {
        showConLed();
        Thread.Sleep(80);
        CMatrixData.matrixData.sendAck_RIO();
        Thread.Sleep(80);
        CMatrixData.matrixData.sendCMD_ACK();
      }
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
      string text = eDevName.Text.Trim();

      CMatrixData.matrixData.setRIO100DevName(text);
      if (CMatrixData.isConnected())
      {
        this.setRotateStatus(true);
        Task.Factory.StartNew(() =>
        {
          Thread.Sleep(1000);
          CMatrixData.matrixData.sendCMD_submitToChangeRVASDevName(ModuleRVAS.MRIO);
          CMatrixData.matrixData.sendCMD_ReadDevinfo(CMatrixData.matrixData.rioDevProvision);
        });
      }
      else
      {
        UpdateDeviceName();
      }
    }

    private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
    }

    private void UpdateDeviceName(string name = null)
    {
      // When no name is passed, the stored device name is read and trimmed; a passed name is used
      // unchanged.
      string text = name ?? CMatrixData.matrixData.nameofRIODev().Trim();
      if (newDeviceModule != null)
      {
        this.newDeviceModule.DeviceName = text;
      }

      this.eDevName.Text = text;

      // Any failure while updating the search page is swallowed, so the name shown on this page is
      // kept.
      try
      {
        SingleTon<SeachDevicePage>.GetInstance().SetDeviceName(CMatrixData.matrixData.m_Rio200Cover.AppID, CMatrixData.matrixData.m_Rio200Cover.DevID, text);
      }
      catch
      {
      }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      ledTimer.Start();
    }

    private void WindowMsg_recevierWndProc(object sender, MessageEventArgs e)
    {
      // Messages that arrive before PageLoad or after unload are dropped.
      if (!pageActive)
      {
        return;
      }

      // Message RIOUIClass resets the ack status and refreshes the whole page.
      if (e.Message == MatrixCMD.RIOUIClass)
      {
        ackStatus = 0;
        Refresh();
      }
    }

    private void eDevName_PreviewKeyDown(object sender, KeyEventArgs e)
    {
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
      // Stopping the timer ends LED polling and acks once the page leaves view.
      ledTimer.Stop();
      pageActive = false;
    }
  }
}
