/*
 * Shows and edits the system settings of the matrix device held in
 * CMatrixData.matrixData.m_A8Cover. These cover the device name, two relays and two GPI channels,
 * each channel with a mode, an input channel, an input gain and eight output gains, plus lock,
 * password and reset actions. Refresh methods copy stored values into the controls. Handlers write
 * user changes back to the store and, when connected, send commands; when offline they usually
 * re-run a refresh. ParentWindow must be assigned before updateDeviceName or any handler that
 * touches _parentWin runs.
 */
using DanteLib;
using Lib.Controls;
using localAVS.ViewModels.VMSGModule;
using MatrixSystemEditor.commom;
using MatrixSystemEditor.common;
using MatrixSystemEditor.Language;
using MatrixSystemEditor.PageLeveII;
using MatrixSystemEditor.PaageLeveI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using static MatrixSystemEditor.common.CMatrixData;
using WPFLocalization;

namespace MatrixSystemEditor.DSPpages

{
	/// <summary>
	/// SystemPage.xaml 的交互逻辑
	/// </summary>
	public partial class SystemPage : System.Windows.Controls.Page
	{
		/// <summary>
		/// Gate for GPI sends from control handlers. updateSystemPage closes it, and it reopens one
		/// second after the newest updateGpi, so control changes caused by a refresh are not sent
		/// back to the device.
		/// </summary>
		bool _canSendGPI = false;
		/// <summary>
		/// Counts updateGpi calls, so that only the newest refresh's delayed task opens the gate.
		/// </summary>
		int _gpiRefreshCount = 0;
		PageLeveII.DSPPage _parentWin;
		System.Collections.Generic.List<string> relayData = new System.Collections.Generic.List<string>();
		/// <summary>
		/// Runs only after a connected factory reset: it fires once, eight seconds after the reset
		/// is sent, and stops itself in its tick.
		/// </summary>
		DispatcherTimer resetFatoryTimer = new DispatcherTimer();
		ComboBox[] InputChannelCbs = new ComboBox[2];
		Cs_Slider[] inputGainSliders = new Cs_Slider[2];
		TextBox[] inputGainTbs = new TextBox[2];
		/// <summary>
		/// Indexed [gpi][output]: two GPI channels with eight output sliders each, matched by index
		/// to outputTbs.
		/// </summary>
		Cs_Slider[][] ouputSliders = new Cs_Slider[2][];
		TextBox[][] outputTbs = new TextBox[2][];

		public SystemPage()
		{
			InitializeComponent();

			// Both indexes are set before the handlers are attached, so this first selection
			// neither stores nor sends a relay value.
			RelayControl1.SelectedIndex = 0;
			RelayControl2.SelectedIndex = 0;
			RelayControl1.SelectionChanged += RelayControl1_SelectionChanged;
			RelayControl2.SelectionChanged += RelayControl2_SelectionChanged;

			if (resetFatoryTimer == null) {
				resetFatoryTimer = new System.Windows.Threading.DispatcherTimer();
			}
			resetFatoryTimer.Interval = new TimeSpan(0, 0, 8);
			resetFatoryTimer.Tick += new System.EventHandler(resetFatoryTimer_Tick);
			resetFatoryTimer.Stop(); //停止计时

			// Controls are looked up by names built from indexes, e.g. i=1, j=3 gives
			// "ouputSlider13" and "outputTb13". A name missing from the XAML leaves null, and the
			// subscription line then throws.
			for (int i = 0; i < 2; ++i) {
				ouputSliders[i] = new Cs_Slider[8];
				outputTbs[i] = new TextBox[8];
				for (int j = 0; j < 8; ++j) {
					string outputSliderName = String.Format("ouputSlider{0}{1}", i, j);
					ouputSliders[i][j] = (Cs_Slider)this.FindName(outputSliderName);
					ouputSliders[i][j].OnKaCs_SliderValueChanged += SystemPage_OnKaCs_SliderValueChanged;

					string tbName = String.Format("outputTb{0}{1}", i, j);
					outputTbs[i][j] = (TextBox)this.FindName(tbName);
				}

				string cbName = String.Format("InputChannelcb{0}", i);
				InputChannelCbs[i] = (ComboBox)this.FindName(cbName);

				string gainTbName = String.Format("inputGainTb{0}", i);
				inputGainTbs[i] = (TextBox)this.FindName(gainTbName);

				string sliderName = String.Format("inputGainSlider{0}", i);
				inputGainSliders[i] = (Cs_Slider)this.FindName(sliderName);
			}

			// The GPI mode combos are attached only after the arrays are filled, because their
			// handler can call updateGpi, which reads every array.
			cb0.SelectionChanged += cbSelectionChanged;
			cb1.SelectionChanged += cbSelectionChanged;		

			// The first refresh runs with _canSendGPI still false, so the selection changes it
			// causes are not sent.
			updateGpi();
		}

		public PageLeveII.DSPPage ParentWindow
		{
			get { return _parentWin; }
			set { _parentWin = value; }
		}

		public void setRotateSpinStatus(Boolean status)
		{
			if (status) {
				factSpin.IsIndeterminate = true;
				factSpin.Visibility = Visibility.Visible;
				itorLabel.Visibility = Visibility.Visible;
			}
			else {
				factSpin.IsIndeterminate = false;
				factSpin.Visibility = Visibility.Hidden;
				itorLabel.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Reads the name back from the store rather than from the text box. It copies that name to
		/// the parent's newDeviceModule when present and to the search page entry keyed by AppID
		/// and DevID.
		/// </summary>
		public void updateDeviceName()
		{
			edtDevice.Text = CMatrixData.matrixData.m_A8Cover.nameofDevice();
			if (ParentWindow.newDeviceModule != null) {
				ParentWindow.newDeviceModule.DeviceName = edtDevice.Text;
			}
			SingleTon<SeachDevicePage>.GetInstance().SetDeviceName(CMatrixData.matrixData.m_A8Cover.AppID, CMatrixData.matrixData.m_A8Cover.DevID, edtDevice.Text);
		}

		public void updateGpi()
		{
			// Setting SelectedIndex to a different value raises cbSelectionChanged, which writes
			// the same value back into m_Gpi.
			cb1.SelectedIndex = CMatrixData.matrixData.m_A8Cover.m_Gpi[1];
			cb0.SelectedIndex = CMatrixData.matrixData.m_A8Cover.m_Gpi[0];
			Visibility visible1 = CMatrixData.matrixData.m_A8Cover.m_Gpi[0] == 1 ? Visibility.Visible : Visibility.Hidden;
			Visibility visible2 = CMatrixData.matrixData.m_A8Cover.m_Gpi[1] == 1 ? Visibility.Visible : Visibility.Hidden;

			// An LED is lit only when its GPI mode is not 0 and its status byte is 1.
			led0.IsSelected = CMatrixData.matrixData.m_A8Cover.m_Gpi[0] != 0 && CMatrixData.matrixData.m_A8Cover.m_GpiStatus[0] == 1;
			led1.IsSelected = CMatrixData.matrixData.m_A8Cover.m_Gpi[1] != 0 && CMatrixData.matrixData.m_A8Cover.m_GpiStatus[1] == 1;


			for (int i = 0; i < 2; ++i) {
				InputChannelCbs[i].SelectedIndex = CMatrixData.matrixData.m_A8Cover.m_GpiInputChannel[i];
				inputGainSliders[i].ValueNum = CMatrixData.matrixData.m_A8Cover.m_GpiInputGain[i];
				// Slider values are half-dB steps from -80 dB, e.g. 100 * 0.5 - 80 = -30 dB and
				// 160 gives 0 dB.
				inputGainTbs[i].Text = string.Format("{0}dB", inputGainSliders[i].ValueNum * 0.5 - 80);

				for (int j = 0; j < 8; ++j) {
					ouputSliders[i][j].ValueNum = CMatrixData.matrixData.m_A8Cover.m_GpiOutputGain[i][j];
					outputTbs[i][j].Text = string.Format("{0}dB", ouputSliders[i][j].ValueNum * 0.5 - 80);
				}
			}

			// This runs on a pool thread after a one-second wait, so controls changed within that
			// second are shown but not sent. A task whose refresh has been followed by another
			// leaves the gate to the newer one.
			int refresh = ++_gpiRefreshCount;
			Task.Factory.StartNew(() => {
				System.Threading.Thread.Sleep(1000);
				if (refresh == _gpiRefreshCount) {
					_canSendGPI = true;
				}
			});
		}

		public void updateRelay()
		{
			// Each relay byte packs the mode in its low four bits and an active flag above them.
			// For example, 18 gives mode 18 % 16 = 2 and 18 / 16 = 1, so the switch lights unless
			// mode 2 is the combo's last item.
			byte data = (byte)(CMatrixData.matrixData.m_A8Cover.m_Relay[0] % 16);
			RelayControl1.SelectedIndex = data;
			btnRelayI.IsSelected = (data != (RelayControl1.Items.Count -1) && (0 < (CMatrixData.matrixData.m_A8Cover.m_Relay[0] / 16))) ? true : false;

			data = (byte)(CMatrixData.matrixData.m_A8Cover.m_Relay[1] % 16);
			RelayControl2.SelectedIndex = data;
			btnRelayII.IsSelected = (data != (RelayControl2.Items.Count - 1) && (0 < (CMatrixData.matrixData.m_A8Cover.m_Relay[1] / 16))) ? true : false;
		}

	
		public void updateSystemPage()
		{
			// The gate is closed before the refreshes, so every control change they trigger stays
			// local. It reopens one second after the updateGpi below.
			_canSendGPI = false;
			
			
			updateRelay();
			
			updateDeviceName();
			updateGpi();

			setRotateSpinStatus(false);
		}

		private void btnChangeDevName_Click(object sender, RoutedEventArgs e)
		{
			CNewDeveName localdevname = new CNewDeveName();
			localdevname.Tag = "devChangeName";
			localdevname.onsubmitNewDeviceChangedEvent += onsubmitNewDevname;
			localdevname.ShowDialog();
		}

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
			MessageBoxResult result = MessageBox.Show(LocalizationManager.ResourceManager.GetString("DefaultSTR"), LocalizationManager.ResourceManager.GetString("Warning"), MessageBoxButton.YesNo);

			if(MessageBoxResult.Yes == result)
            {
				CMatrixData.matrixData.m_A8Cover.setDevicename(LocalizationXamlManager.GetString("MatrixA8Name"));
				if (CMatrixData.isConnected()) {
					CMDSender.sendMSG_note_ChangeDevName(12, 1);
					_parentWin.onLineCheckCounter = 0;
					SendAction.Echo(() => {
						CMatrixData.matrixData.sendCMD_submitToChangeDevName();

					}, 3);
                }
                else
                {
					updateDeviceName();
                }
            }
        }

        private void btnRelay_Click(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Stores the GPI mode at the combo's iTg index. When connected, the mode is sent only if
		/// the gate is open and a parent window exists; when offline, the page refreshes.
		/// </summary>
		private void cbSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var control = sender as TComboBox;

			CMatrixData.matrixData.m_A8Cover.m_Gpi[control.iTg] = (byte)control.SelectedIndex;
			if (CMatrixData.isConnected()) {

				if (_canSendGPI) {
					if (_parentWin == null) {
						return;
					}
					_parentWin.onLineCheckCounter = 0;
					CMatrixData.matrixData.sendCMD_GPI();
					// The three sends are 50 ms apart on the UI thread, blocking it for about 100
					// ms.
					System.Threading.Thread.Sleep(50);
					CMatrixData.matrixData.sendCMD_GPI();
					System.Threading.Thread.Sleep(50);
					CMatrixData.matrixData.sendCMD_GPI();
				}
			}
			else {
				updateGpi();
			}
		}


		void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
		}
		void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{

		}

		private void edtDevice_KeyDown(object sender, KeyEventArgs e)
		{
			// Return commits the trimmed text as the name. When connected, it notes the change and
			// hands the send to SendAction.Echo with a count of 3; when offline, it refreshes the
			// box from the store.
			if (e.Key == Key.Return) {
				string testvalue = edtDevice.Text.Trim();
				CMatrixData.matrixData.m_A8Cover.setDevicename(testvalue);
				if (CMatrixData.isConnected()) {
					CMDSender.sendMSG_note_ChangeDevName(12, 1);
					_parentWin.onLineCheckCounter = 0;
					SendAction.Echo(() => {
						CMatrixData.matrixData.sendCMD_submitToChangeDevName();

					}, 3);
				}
                else
                {
					updateDeviceName();
                }
			}
		}

        private void edtDevice_LostFocus(object sender, RoutedEventArgs e)
        {
			updateDeviceName();
		}

        private void EdtDevice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        private void EdtDevice_TextChanged(object sender, TextChangedEventArgs e)
        {
			var tb = sender as TextBox;
			// Only typing in a focused box is handled, so text set by updateDeviceName while the
			// box is unfocused does not reach the store.
			if (!tb.IsFocused) {
				return;
			}
			LConst.inputCheckValid16(tb);

			// For a local device, each keystroke renames at once and refreshes the box from the
			// stored name.
			if (CMatrixData.matrixData.m_A8Cover.IsLocalDevice) {
				CMatrixData.matrixData.m_A8Cover.setDevicename(tb.Text);
				updateDeviceName();

			}
		}

        private void InputChannelcbSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			var combo = sender as TComboBox;
			int index = combo.iTg;

			CMatrixData.matrixData.m_A8Cover.m_GpiInputChannel[index] = (byte)combo.SelectedIndex;
			// Sends only to a connected non-local device with the gate open. Otherwise the page
			// refreshes from the store, which now holds the new channel.
			if (CMatrixData.isConnected() && !CMatrixData.matrixData.m_A8Cover.IsLocalDevice) {
				if (_canSendGPI) {
					SendAction.Echo(() => {
						CMatrixData.matrixData.sendCMD_GPI();

					}, 3);
				}
			}
			else {
				updateGpi();
			}
		}

		private void InputGainSliderValueChange(object sender, int value)
		{
			Cs_Slider slider = sender as Cs_Slider;
			int index = slider.iTag;

			// When connected to a remote device, the value goes to s_GpiInputGain and is sent only
			// while isReady is set. Clearing isReady blocks later slider sends from this page
			// until it is true again. Otherwise m_GpiInputGain is updated and shown.
			if (CMatrixData.isConnected() && !CMatrixData.matrixData.m_A8Cover.IsLocalDevice) {
				if (_canSendGPI && CMatrixData.matrixData.isReady) {
					CMatrixData.matrixData.m_A8Cover.s_GpiInputGain[index] = (byte)value;
					CMatrixData.matrixData.sendCMD_GPI();

					CMatrixData.matrixData.isReady = false;
				}
			}
			else {
				CMatrixData.matrixData.m_A8Cover.m_GpiInputGain[index] = (byte)value;
				updateGpi();
			}

		}

        private void lockSysBtn_click(object sender, RoutedEventArgs e)
        {
			// The lock flag is set before the connection check. When offline, the parent's
			// password popup opens and nothing is sent.
			CMatrixData.matrixData.m_A8Cover.lockFlag = 1;
			if (!CMatrixData.isConnected()) {
				ParentWindow.popupPwdWindow();
				return;
			}
			SendAction.Echo(() => {
				CMatrixData.matrixData.sendCMD_WriteLockPWD();
			}, 3);
		}

		private void pwdSetBtn_click(object sender, RoutedEventArgs e)
		{
			ChangeLockPWD chgPwd = new ChangeLockPWD();
			bool? result = chgPwd.ShowDialog();
			// The password is written only when the dialog returns true.
			if (result.HasValue && result.Value == true) {
				SendAction.Echo(() => {
					CMatrixData.matrixData.sendCMD_WriteLockPWD();
				}, 3);
			}
		}

		void RelayControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A selection that already shows the stored mode comes from updateRelay: nothing to
			// store or send.
			if ((sender as TComboBox).SelectedIndex == CMatrixData.matrixData.m_A8Cover.m_Relay[0] % 16) return;
			// The raw index is stored, so the active flag in the upper bits is cleared in the
			// store.
			CMatrixData.matrixData.m_A8Cover.m_Relay[0] = (byte)((sender as TComboBox).SelectedIndex);

			if (CMatrixData.isConnected()) {
				_parentWin.onLineCheckCounter = 0;
				CMatrixData.matrixData.sendCMD_RelayControl();
				// The three sends are 30 ms apart on the UI thread.
				System.Threading.Thread.Sleep(30);
				CMatrixData.matrixData.sendCMD_RelayControl();
				System.Threading.Thread.Sleep(30);
				CMatrixData.matrixData.sendCMD_RelayControl();
			}
			else {
				updateRelay();
			}
		}

		void RelayControl2_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if ((sender as TComboBox).SelectedIndex == CMatrixData.matrixData.m_A8Cover.m_Relay[1] % 16) return;
			CMatrixData.matrixData.m_A8Cover.m_Relay[1] = (byte)((sender as TComboBox).SelectedIndex);

			if (CMatrixData.isConnected()) {
				_parentWin.onLineCheckCounter = 0;
				CMatrixData.matrixData.sendCMD_RelayControl();
				System.Threading.Thread.Sleep(30);
				CMatrixData.matrixData.sendCMD_RelayControl();
				System.Threading.Thread.Sleep(30);
				CMatrixData.matrixData.sendCMD_RelayControl();
			}
			else {
				updateRelay();
			}
		}


		private void resetBtn_Click(object sender, RoutedEventArgs e)
        {
			MessageBoxResult result = MessageBox.Show(LocalizationManager.ResourceManager.GetString("MSGResetDefaultSetting"), LocalizationManager.ResourceManager.GetString("Warning"),
				MessageBoxButton.YesNo, MessageBoxImage.Warning);
			if (MessageBoxResult.Yes == result) {
				byte[] data = new byte[1] { 1 };
                // The reset notification goes out whether or not a device is connected.
                Messenger.Notify(7, 7, LConst.PCMD_NotifReset_CaseReset, data);

				if (CMatrixData.isConnected()) {
					resetBtn.IsEnabled = false;
					CMatrixData.matrixData.m_A8Cover.flatEQByManul();
					// The button stays disabled for about four seconds. The continuation runs on
					// the UI context captured here, which allows it to touch the button.
					Task.Factory.StartNew(() => {
						System.Threading.Thread.Sleep(3999);
					}).ContinueWith((t) =>
					{
						resetBtn.IsEnabled = true;
					}, TaskScheduler.FromCurrentSynchronizationContext());

					_parentWin.onLineCheckCounter = 0;
					_parentWin.isDefaultSetting_beging = true;

					SendAction.Echo(() => {
						CMatrixData.matrixData.sendCMD_ResetToDefaultSetting();

					}, 3);

					// The spinner stays visible until updateSystemPage calls
					// setRotateSpinStatus(false).
					setRotateSpinStatus(true);
				}
			}
		}

		private void resetFatoryBtn_Click(object sender, RoutedEventArgs e)
		{
			MessageBoxResult result = MessageBox.Show(LocalizationManager.ResourceManager.GetString("MSGResetFactorySetting")
				, LocalizationManager.ResourceManager.GetString("Warning")
				, MessageBoxButton.YesNo, MessageBoxImage.Warning);
			if (MessageBoxResult.Yes == result) {
				byte[] data = new byte[1] { 1 };
                Messenger.Notify(7, 7, LConst.PCMD_NotifReset_CaseReset, data);

				if (CMatrixData.isConnected()) {
					resetFatoryBtn.IsEnabled = false;
					Task.Factory.StartNew(() => {
						System.Threading.Thread.Sleep(3999);
					}).ContinueWith((t) =>
					{
						resetFatoryBtn.IsEnabled = true;
					}, TaskScheduler.FromCurrentSynchronizationContext());
					

					CMatrixData.matrixData.m_A8Cover.flatEQByManul();
					_parentWin.isDefaultSetting_beging = true;

					_parentWin.onLineCheckCounter = 0;
					SendAction.Echo(() => {
						CMatrixData.matrixData.sendCMD_ResetToDefaultFactory();
					}, 3);

					setRotateSpinStatus(true);

					// After eight seconds the timer tick hides the spinner, even if no refresh has
					// arrived.
					resetFatoryTimer.Start();
				}
			}
		}

		private void resetFatoryTimer_Tick(object sender, EventArgs e)
		{
			setRotateSpinStatus(false);
			resetFatoryTimer.Stop();
			// Sent once from the first tick, because the timer is stopped just before.
			CMDSender.sendMsgWithoutData(MatrixCMD.CMainWindowGUIClass, 0x601, 0x87, 0, 0);
		}

		void SystemPage_OnKaCs_SliderValueChanged(object sender, int value)
		{
			Cs_Slider slider = sender as Cs_Slider;
			// The slider's iTag packs two digits, e.g. 13 gives GPI 1 and output 3. The send and
			// offline rules match InputGainSliderValueChange, using s_GpiOutputGain and
			// m_GpiOutputGain.
			int gpiIndex = slider.iTag / 10;
			int outputIndex = slider.iTag % 10;

			if (CMatrixData.isConnected() && !CMatrixData.matrixData.m_A8Cover.IsLocalDevice) {
				if (_canSendGPI && CMatrixData.matrixData.isReady) {
					CMatrixData.matrixData.m_A8Cover.s_GpiOutputGain[gpiIndex][outputIndex] = (byte)value;
					CMatrixData.matrixData.sendCMD_GPI();

					CMatrixData.matrixData.isReady = false;
				}
			}
			else {
				CMatrixData.matrixData.m_A8Cover.m_GpiOutputGain[gpiIndex][outputIndex] = (byte)value;
				updateGpi();
			}
		}

		void onsubmitNewDevname(object sender)
		{

			CNewDeveName localdevname = sender as CNewDeveName;
			if (localdevname != null) {
				string testvalue = localdevname.edInput.Text.Trim();
				string dialogTag = localdevname.Tag as string;
				// Only the dialog opened by btnChangeDevName_Click carries this tag. When offline,
				// the name is stored but the text box is not refreshed here.
				if (dialogTag.CompareTo("devChangeName") == 0) {
					CMatrixData.matrixData.m_A8Cover.setDevicename(testvalue);

					if (CMatrixData.isConnected()) {
						CMDSender.sendMSG_note_ChangeDevName(12, 1);
						_parentWin.onLineCheckCounter = 0;
						SendAction.Echo(() => {
							CMatrixData.matrixData.sendCMD_submitToChangeDevName();

						}, 3);
					}
				}
			}

			Debug.WriteLine("on submit to new devname...now...");
		}

		void updateRelayControl(int index, bool isHighLighted)
		{
			// Index 1 selects btnRelayI; any other index selects btnRelayII.
			string name = "btnRelay" + (index == 1 ? "I" : "II");
			Lib.Controls.CSwitcher cs = (Lib.Controls.CSwitcher)this.FindName(name);
			cs.IsSelected = isHighLighted;

		}

        private void edtDevice_PreviewKeyDown(object sender, KeyEventArgs e)
        {
		}
    }
}
