/*
 * Backs a DSP page built around a 20×20 routing matrix, four input and four output gain spinners,
 * and four output source combo boxes (OutputCombobox_9..12). Each user edit is first written into
 * CMatrixData.matrixData.m_A8Cover. When connected to a non-local device, the matching command is
 * then sent through SendAction.Echo. Otherwise the page redraws from that data. The public update
 * methods copy m_A8Cover back into the controls. Handlers that send also set the parent page's
 * onLineCheckCounter to 0, so ParentWindow must be assigned before a connected edit arrives.
 */
using Lib.Controls;
using MatrixSystemEditor.common;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MatrixSystemEditor.DSPpages
{
    /// <summary>
    /// SubMatrixPage.xaml 的交互逻辑
    /// </summary>
    public partial class SubMatrixPage : Page
    {
        /// <summary>
        /// Parent DSP page, assigned through ParentWindow; dereferenced only on the connected,
        /// non-local send paths.
        /// </summary>
        private PageLeveII.DSPPage _parentWin = null;
        public SubMatrixPage()
        {
            InitializeComponent();
            // Matrix cell clicks and channel renames from the matrix control feed back into
            // m_A8Cover through these two handlers.
            this.matrixCtl.onMatrixValueControlChangedEvent += new CMatrixControl.matrixValueControlChanged(onMatrixChanged);
            this.matrixCtl.ChannelNameChangeEvent += new CMatrixControl.ChannelNameChangeEventHandler(onChannelNameChanged);
            matrixCtl.setUniformColor(Brushes.Black);
        }

        public PageLeveII.DSPPage ParentWindow
        {
            set
            {
                _parentWin = value;
            }
            get
            {
                return _parentWin;
            }
        }

        /// <summary>
        /// Maps a channel index to its spinner name. Indices 8..11 give Input_Gain_1..4 (index
        /// minus 7), and indices 20..23 give Output_Gain_1..4 (index minus 19). For example, 21
        /// selects Output_Gain_2.
        /// </summary>
        public void updateGain(int chindex)
        {
            Debug.WriteLine("chindex " + chindex);
            
            int srcIndex = chindex - (chindex > 11 ? 19 : 7);
            string gainName = (chindex > 11 ? "Output" : "Input") + "_Gain_" + srcIndex;
            SpinnerControl spi = this.FindName(gainName) as SpinnerControl;

            Debug.WriteLine("update " + gainName);
            byte value = CMatrixData.matrixData.m_A8Cover.m_ChanelEdit[chindex].chGain;

            if (spi != null) {
                spi.Value = value;
                // Inverse of GainSpin_onStrToValue: a stored 153 is shown as 153*0.5-80 = -3.5dB.
                spi.valueTxt = (value * 0.5 - 80) + "dB";
            }

            return;
        }
        /// <summary>
        /// Loads the four AES mixer entries into combo boxes 9..12 by position, so
        /// m_AesMixerData[0] goes to OutputCombobox_9.
        /// </summary>
        public void updateSetup()
        {
            for (int i = 0; i < 4; i++) {
                int index = CMatrixData.matrixData.m_A8Cover.m_AesMixerData[i];
                TComboBox tb = (TComboBox)this.FindName("OutputCombobox_" + (i + 9));
                if (tb != null)
                    tb.SelectedIndex = index;
            }
        }
        private bool GainSpin_onStrToValue(out int value, string str)
        {
            double drst;
            bool brst;
            if (double.TryParse(str, out drst)) {
                drst = Math.Min(15, Math.Max(drst, -80));
                // Clamps the text to -80..15 dB, then stores twice the offset from -80. The cast
                // truncates after doubling, so the value lands on a half-dB step in 0..190:
                // "-3.5" gives 153, and "-3.7" gives (int)152.6 = 152.
                value = (int)((drst + 80) * 2);
                brst = true;
            } else {
                value = 0;
                brst = false;
            }
            return brst;
        }
        /// <summary>
        /// Wires the text parser and click handler onto all eight gain spinners. It fills each
        /// output combo box with CDefine.inputNameArray and selects index 0 before subscribing to
        /// SelectionChanged, so that initial selection does not reach OutputSetupChanged.
        /// </summary>
        private void InitSpin()
        {
            string name = "";
            SpinnerControl sp;

            for (int i = 1; i <= 4; i++) {
                name = "Input_Gain_" + i;
                sp = this.FindName(name) as SpinnerControl;
                sp.onStrToValue += GainSpin_onStrToValue;
                sp.onSpinValueClickChangeEvent += spinnerValueChange;
            }

            for (int i = 1; i <= 4; i++) {
                name = "Output_Gain_" + i;
                sp = this.FindName(name) as SpinnerControl;
                sp.onStrToValue += GainSpin_onStrToValue;
                sp.onSpinValueClickChangeEvent += spinnerValueChange;
            }

            for (int i = 9; i <= 12; i++) {
                name = "OutputCombobox_" + i;
                TComboBox tb = this.FindName(name) as TComboBox;
                tb.ItemsSource = CDefine.inputNameArray;
                tb.setSelectindex(0);
                tb.SelectionChanged += OutputSetupChanged;
            }
            
        }
        private void onChannelNameChanged(bool isInput, int chindex,string name)
        {
            Debug.WriteLine("通道 " + chindex + " 名：" + name);
            string tmpName = name.Trim();
            // Indices from 12 up are network channels, with outputs offset by 8 (input 14 becomes
            // network name 2). Lower indices use the main name table, with outputs offset by 12
            // (output 3 becomes name 15).
            if (chindex >= 12) {
                CMatrixData.matrixData.m_A8Cover.setNameOfNetChannel(chindex - 12 + (isInput ? 0:8), tmpName);
            } else {
                CMatrixData.matrixData.m_A8Cover.setNameOfChannel(chindex + (isInput ? 0 : 12), tmpName);
            }

            if (CMatrixData.isConnected() && !CMatrixData.matrixData.m_A8Cover.IsLocalDevice) {
                SendAction.Echo(delegate
                {
                    CMatrixData.matrixData.sendCMD_ChangeChNameService(chindex, isInput);
                },3);
            } else {
                updateAllChannelName();
            }
        }

        private void OutputSetupChanged(object sender,SelectionChangedEventArgs e)
        {
            TComboBox tb = sender as TComboBox;
            // The id comes from the text after the underscore, so "OutputCombobox_10" writes
            // m_AesMixerData[1].
            byte id = byte.Parse(tb.Name.Split('_')[1]);
            byte iv = (byte)tb.SelectedIndex;

            CMatrixData.matrixData.m_A8Cover.m_AesMixerData[id - 9] = iv;
            if (CMatrixData.isConnected() && !CMatrixData.matrixData.m_A8Cover.IsLocalDevice) {
                _parentWin.onLineCheckCounter = 0;

                SendAction.Echo(delegate
                {
                    CMatrixData.matrixData.sendCMD_AESMixer();
                },3);

                // Blocks the calling thread for 80 ms after the send is queued through
                // SendAction.Echo.
                System.Threading.Thread.Sleep(80);
            } else {
                updateSetup();
            }

            return;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Fetches network names before the name refresh, which reads names 24..39 from
            // m_NetChanelName.
            CMatrixData.matrixData.getNetworkNames();
            updateSetup();
            updateAllChannelName();

            return;
        }

        /// <summary>
        /// Parses "Input_Gain_2" into prefix Input and id 2, giving channel 9; "Output_Gain_2"
        /// gives 21. This matches the mapping used by updateGain.
        /// </summary>
        private void spinnerValueChange(object sender, int cvalue, EQFragType etype, int itg, EventArgs e)
        {
            string spinnerName = (sender as SpinnerControl).Name;
            string prefix = spinnerName.Split('_')[0];
            int id = int.Parse(spinnerName.Split('_')[2]);

            int chindex = 0;
            if (prefix.Equals("Input")) {
                chindex = id + 7;
            } else {
                chindex = id + 19;    
            }

            CMatrixData.matrixData.m_A8Cover.setChGain(chindex, (byte)cvalue);

            if (CMatrixData.isConnected() && !CMatrixData.matrixData.m_A8Cover.IsLocalDevice) {
                _parentWin.onLineCheckCounter = 0;
                SendAction.Echo(delegate {
                    CMatrixData.matrixData.sendCMD_FaderGain(chindex);
                },3);
                System.Threading.Thread.Sleep(80);
            } else {
                updateGain(chindex);
            }

            return;
        }

        /// <summary>
        /// Covers 40 names: 24 from the main table followed by 16 network names.
        /// </summary>
        public void updateAllChannelName()
        {
            for (int i = 0; i < 40; i++) {
                updateChannelName(i);
            }
        }

        public void updateChannelName(int channelIndex)
        {
            string name;
            if (channelIndex < 24) {
                name = CMatrixData.matrixData.m_A8Cover.nameOfChannel(channelIndex);
                CommLibrary.IPProces.printAryByte("通道 " + channelIndex, CMatrixData.matrixData.m_A8Cover.m_chanelName[channelIndex]);
            } else {
                name = CMatrixData.matrixData.m_A8Cover.nameOfNetChannel(channelIndex-24);
                CommLibrary.IPProces.printAryByte("通道 " + channelIndex, CMatrixData.matrixData.m_A8Cover.m_NetChanelName[channelIndex-24]);
            }

            // A failure in the matrix control's name setter is only logged, so the loop in
            // updateAllChannelName continues with later channels.
            try {
                matrixCtl.setChannelName(channelIndex, name);
            } catch (Exception ex) {
                Debug.WriteLine("" + ex);
            }
            return;
        }

        /// <summary>
        /// Copies all 20 rows of gains and on/off flags into the control's own arrays before a
        /// single refresh. It then refreshes gain spinners 8..11 and 20..23, which are the four
        /// input and four output spinners.
        /// </summary>
        public void updateMatrixPage_fromData()
        {
            for (int i = 0; i < 20; i++) {
                Array.Copy(CMatrixData.matrixData.m_A8Cover.m_matrixAry[i], this.matrixCtl.m_matrix[i], 20);
                Array.Copy(CMatrixData.matrixData.m_A8Cover.m_matrixAryOnOff[i], this.matrixCtl.m_matrixOnOff[i], 20);
            }

            matrixCtl.refreshControl();
            for(int i = 8;i < 12; i++) {
                updateGain(i);
                updateGain(i+12);
            }
            return;
        }

        /// <summary>
        /// Same copy as updateMatrixPage_fromData but limited to row r, so the row must be within
        /// 0..19.
        /// </summary>
        public void updateMatrixWithRow_fromData(int r)
        {
            Array.Copy(CMatrixData.matrixData.m_A8Cover.m_matrixAry[r], this.matrixCtl.m_matrix[r], 20);
            Array.Copy(CMatrixData.matrixData.m_A8Cover.m_matrixAryOnOff[r], this.matrixCtl.m_matrixOnOff[r], 20);

            matrixCtl.refreshControl();
            return;
        }

        private void onMatrixChanged(object sender, int row, int column)
        {
            CMatrixControl ctl =sender as CMatrixControl;
            // Both the gain and the on/off state of the clicked cell are copied from the control
            // into m_A8Cover before any command is built from it.
            CMatrixData.matrixData.m_A8Cover.m_matrixAry[row][column] = ctl.m_matrix[row][column];
            CMatrixData.matrixData.m_A8Cover.m_matrixAryOnOff[row][column] = ctl.m_matrixOnOff[row][column];
            Debug.WriteLine("matrix click row {0} column {1} gain {2} ", row, column, CMatrixData.matrixData.m_A8Cover.m_matrixAry[row][column]);

            // The row command is sent here for every click. On the connected, non-local path, the
            // same row is sent again through SendAction.Echo.
            CMatrixData.matrixData.sendCMD_Matrix(row);
            
            if (CMatrixData.isConnected() && !CMatrixData.matrixData.m_A8Cover.IsLocalDevice) {
                _parentWin.onLineCheckCounter = 0;
                SendAction.Echo(delegate {
                    CMatrixData.matrixData.sendCMD_Matrix(row);
                },3);
            } else {
                updateMatrixWithRow_fromData(row);
            }

            return;
        }
    }
}
