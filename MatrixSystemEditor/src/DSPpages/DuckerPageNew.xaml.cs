/*
 * A WPF page for editing ducker settings: a grid of priority-level combo boxes (8 outputs by 20
 * inputs) and, for each of 8 duckers, threshold, depth and release-time spinners plus a bypass
 * switch. Controls are looked up by names built from their indexes. Each edit handler writes the
 * new value into the shared arrays of CMatrixData.matrixData.m_A8Cover. When a device is
 * connected, the handler sends a command through SendAction.Echo; otherwise it redraws the
 * controls from those arrays. On load, the whole page is refreshed from the same shared data.
 */
using Lib.Controls;
using MatrixSystemEditor.common;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MatrixSystemEditor.DSPpages
{
    /// <summary>
    /// Interaction logic for DuckerPageNew.xaml
    /// </summary>
    public partial class DuckerPageNew : Page
    {
        /// <summary>
        /// The 16 labels "Level 0" to "Level 15" are shared as the ItemsSource of every priority
        /// combo box, so a box's selected index is the priority byte it stores.
        /// </summary>
        string[] levelArray = new string[16];


        public DuckerPageNew()
        {
            InitializeComponent();
            InitData();
        }

        private void InitData()
        {
            for (int i = 0; i < 16; i++)
            {
                levelArray[i] = "Level " + i;
            }

            string panelname = "";

            //OutputIndex
            for (int OutputIndex = 1; OutputIndex <= 8; OutputIndex++)
            {
                //InputIndex
                for (int inputIndex = 1; inputIndex <= 20; inputIndex++)
                {
                    // Outputs 1..8 and inputs 1..20 are both numbered from 1 in the control names,
                    // e.g. "Combobox3_12".
                    panelname = "Combobox" + OutputIndex + "_" + inputIndex;
                    TComboBox combobox = this.FindName(panelname) as TComboBox;
                    combobox.ItemsSource = levelArray;
                    // The initial selection is set before LevelSelectionChanged is attached, so
                    // filling the page does not run that handler or write to the priority data.
                    combobox.setSelectindex(0);
                    combobox.SelectionChanged += LevelSelectionChanged;
                }
            }

            for (int duckerIndex = 0; duckerIndex < 8; duckerIndex++)
            {
                //threshold
                panelname = "Ducker_Threshold_" + duckerIndex;
                SpinnerControl spinner = this.FindName(panelname) as SpinnerControl;
                spinner.onSpinValueClickChangeEvent += this.ThresholdChanged;
                // The threshold spinner holds 0..80 and is displayed as value minus 80 dB, so 0
                // shows "-80dB" and 80 shows "0dB".
                spinner.Maximum = 80;
                spinner.onStrToValue += Threshold_onStrToValue;

                //depth
                panelname = "Ducker_Depth_" + duckerIndex;
                spinner = this.FindName(panelname) as SpinnerControl;
                spinner.onSpinValueClickChangeEvent += DepthChanged;
                // The depth spinner holds 0..60 and is shown as value minus 60 dB.
                spinner.Maximum = 60;
                spinner.onStrToValue += Depth_onStrToValue;

                //time
                panelname = "Ducker_Time_" + duckerIndex;
                spinner = this.FindName(panelname) as SpinnerControl;
                spinner.onSpinValueClickChangeEvent += TimeChanged;
                // The release-time spinner value is an index into CFinal.strDuck_Release, so its
                // maximum is that array's last index.
                spinner.Maximum = CFinal.strDuck_Release.Length - 1;

                //bypass
                panelname = "Ducker_Bypass_" + duckerIndex;
                CSwitcher switcher = this.FindName(panelname) as CSwitcher;
                switcher.Click += BypassClicked;
            }
        }

        /// <summary>
        /// Converts typed depth text to a spinner value by keeping only the part before '.', then
        /// adding the 60 dB offset and clamping to 0..60. For example, "-12.5" gives -12 and then
        /// 48, while "10" gives 70 and is clamped to 60. Text that does not parse yields 0 and
        /// false.
        /// </summary>
        bool Depth_onStrToValue(out int value, string str)
        {
            str = str.Split('.')[0];
            int i;
            if (int.TryParse(str, out i))
            {
                value = i + 60;
                value = Math.Min(60, Math.Max(0, value));

                return true;
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// This works the same way as the depth conversion but with an 80 dB offset: "-30" gives
        /// 50, and "-95" gives -15, which is clamped to 0.
        /// </summary>
        bool Threshold_onStrToValue(out int value, string str)
        {
            str = str.Split('.')[0];
            int i;
            if (int.TryParse(str, out i))
            {
                value = i + 80;
                value = Math.Min(80, Math.Max(0, value));

                return true;
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// Stores the bypass state as byte 0 when the switch is selected and 1 when it is not, in
        /// slot 5 of the ducker's parameter row.
        /// </summary>
        void BypassClicked(object sender, RoutedEventArgs e)
        {
            int value = 0;
            CSwitcher switcher = sender as CSwitcher;
            if (switcher.IsSelected)
            {
                value = 0;
            }
            else
            {
                value = 1;
            }

            // The control's iTag is used as the ducker's row index into m_duckerParameters.
            int itemindex = switcher.iTag;

            CMatrixData.matrixData.m_A8Cover.m_duckerParameters[itemindex][5] = (byte)value;

            // When connected to a device that is not local, this ducker's whole parameter row is
            // sent. Otherwise the controls are only redrawn from the stored row.
            if (CMatrixData.isConnected() && !CMatrixData.matrixData.m_A8Cover.IsLocalDevice)
            {
                SendAction.Echo(() =>
                {
                    CMatrixData.matrixData.sendCMD_DuckerParameter(itemindex);
                }, 3);
            }
            else
            {
                updateDuckerParameterFromData(itemindex);
            }
        }

        void TimeChanged(object sender, int cvalue, EQFragType etype, int itg, EventArgs e)
        {
            SpinnerControl spinner = sender as SpinnerControl;
            int itemindex = spinner.iTag;

            // Slot 4 holds the release-time index. The handlers below use slot 1 for depth and
            // slot 0 for threshold.
            CMatrixData.matrixData.m_A8Cover.m_duckerParameters[itemindex][4] = (byte)cvalue;

            if (CMatrixData.isConnected() && !CMatrixData.matrixData.m_A8Cover.IsLocalDevice)
            {
                SendAction.Echo(() =>
                {
                    CMatrixData.matrixData.sendCMD_DuckerParameter(itemindex);
                }, 3);
            }
            else
            {
                updateDuckerParameterFromData(itemindex);
            }
        }


        void DepthChanged(object sender, int cvalue, EQFragType etype, int itg, EventArgs e)
        {
            SpinnerControl spinner = sender as SpinnerControl;
            int itemindex = spinner.iTag;

            CMatrixData.matrixData.m_A8Cover.m_duckerParameters[itemindex][1] = (byte)cvalue;

            if (CMatrixData.isConnected() && !CMatrixData.matrixData.m_A8Cover.IsLocalDevice)
            {
                SendAction.Echo(() =>
                {
                    CMatrixData.matrixData.sendCMD_DuckerParameter(itemindex);
                }, 3);
            }
            else
            {
                updateDuckerParameterFromData(itemindex);
            }
        }

        void ThresholdChanged(object sender, int cvalue, EQFragType etype, int itg, EventArgs e)
        {
            SpinnerControl spinner = sender as SpinnerControl;
            int itemindex = spinner.iTag;

            CMatrixData.matrixData.m_A8Cover.m_duckerParameters[itemindex][0] = (byte)cvalue;

            if (CMatrixData.isConnected() && !CMatrixData.matrixData.m_A8Cover.IsLocalDevice)
            {
                SendAction.Echo(() =>
                {
                    CMatrixData.matrixData.sendCMD_DuckerParameter(itemindex);
                }, 3);
            }
            else
            {
                updateDuckerParameterFromData(itemindex);
            }
        }

        /// <summary>
        /// Refreshes the parameter controls of all 8 duckers, indexes 0..7, from the stored rows.
        /// </summary>
        void updateDuckerParameters_fromData()
        {
            for (int i = 0; i < 8; i++)
            {
                updateDuckerParameterFromData(i);
            }
        }

        /// <summary>
        /// Reads slots 0, 1, 4 and 5 of the ducker's row into its controls. The null checks skip
        /// any control that is not found.
        /// </summary>
        public void updateDuckerParameterFromData(int duckerIndex)
        {
            string panelname = string.Empty;

            //threshold
            panelname = "Ducker_Threshold_" + duckerIndex;
            SpinnerControl spinner = (SpinnerControl)this.FindName(panelname);
            int value = CMatrixData.matrixData.m_A8Cover.m_duckerParameters[duckerIndex][0];
            if (spinner != null)
            {
                spinner.Value = value;
                // For example, a stored threshold of 50 is shown as "-30dB".
                spinner.valueTxt = (value - 80) + "dB";
            }

            //depth
            panelname = "Ducker_Depth_" + duckerIndex;
            spinner = (SpinnerControl)this.FindName(panelname);
            value = CMatrixData.matrixData.m_A8Cover.m_duckerParameters[duckerIndex][1];
            if (spinner != null)
            {
                spinner.Value = value;
                spinner.valueTxt = (value - 60) + "dB";
            }

            //time
            panelname = "Ducker_Time_" + duckerIndex;
            spinner = (SpinnerControl)this.FindName(panelname);
            value = CMatrixData.matrixData.m_A8Cover.m_duckerParameters[duckerIndex][4];
            System.Diagnostics.Debug.WriteLine("Ducker_Time index " + value);
            if (spinner != null)
            {
                spinner.Value = value;
                // The stored byte is used directly as an index into the release-time strings, so
                // it must lie within 0..Length-1, the range the spinner's maximum keeps.
                spinner.valueTxt = CFinal.strDuck_Release[value];
            }

            //bypass
            panelname = "Ducker_Bypass_" + duckerIndex;
            CSwitcher switcher = (CSwitcher)this.FindName(panelname);
            value = CMatrixData.matrixData.m_A8Cover.m_duckerParameters[duckerIndex][5];
            if (switcher != null)
            {
                switcher.IsSelected = (value == 1);
            }
        }

        void LevelSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TComboBox combobox = sender as TComboBox;
            // The output and input are recovered from the name: "Combobox3_12" splits into
            // "Combobox3" and "12", giving input 12. The output is taken from the last character
            // of the first part, which covers single-digit outputs 1..8.
            string[] nameParts = combobox.Name.Split('_');
            int inputIndex = int.Parse(nameParts[1]);
            int OutputIndex = int.Parse(nameParts[0].Substring(nameParts[0].Length - 1));

            // The priority is stored zero-based as [output-1][input-1].
            CMatrixData.matrixData.m_A8Cover.duckerPriorityData[OutputIndex - 1][inputIndex - 1] = (byte)combobox.SelectedIndex;

            // Unlike the parameter handlers, this sends whenever connected, without checking
            // IsLocalDevice. It sends the priority row for the whole output.
            if (CMatrixData.isConnected())
            {
                SendAction.Echo(() =>
                {
                    CMatrixData.matrixData.send_CMD_DuckerPriority(OutputIndex - 1);
                }, 3);
            }
            else
            {
                updateSinglePriorityFromData(OutputIndex - 1);
            }
        }

        /// <summary>
        /// itemindex is the zero-based output. Bytes 0..19 of its priority row select the levels of
        /// the controls named for inputs 1..20.
        /// </summary>
        public void updateSinglePriorityFromData(int itemindex)
        {
            byte[] prioritybytes = CMatrixData.matrixData.m_A8Cover.duckerPriorityData[itemindex];

            for (int inputIndex = 1; inputIndex < 21; inputIndex++)
            {
                string panelname = "Combobox" + (itemindex + 1) + "_" + inputIndex;
                TComboBox combobox = this.FindName(panelname) as TComboBox;
                if (combobox != null)
                {
                    combobox.setSelectindex(prioritybytes[inputIndex - 1]);
                }
            }
        }


        public void updateSingleLevelSelection(int inputIndex, int outputIndex, int selectionIndex)
        {
            string panelname = string.Empty;

            // Controls are named "Combobox<output>_<input>", both numbered from 1 as the two
            // indexes are.
            panelname = "Combobox" + outputIndex + "_" + inputIndex;
            // If the lookup does not yield a ComboBox, nothing changes.
            ComboBox combobox = this.FindName(panelname) as ComboBox;
            if (combobox != null)
            {
                combobox.SelectedIndex = selectionIndex;
            }
        }

        /// <summary>
        /// Applies a raw byte block laid out differently from m_duckerParameters: byte 0 is
        /// threshold, byte 1 is depth, bytes 2-3 are the time and byte 4 is bypass. It only updates
        /// controls, and leaves the stored rows and the time text unchanged.
        /// </summary>
        public void updateDuckerData(byte[] data, int duckerIndex)
        {
            string panelname = string.Empty;

            //threshold
            panelname = "Ducker_Threshold_" + duckerIndex;
            SpinnerControl spinner = this.FindName(panelname) as SpinnerControl;
            spinner.Value = data[0];
            spinner.valueTxt = (data[0] - 80) + "dB";

            //depth
            panelname = "Ducker_Depth_" + duckerIndex;
            spinner = this.FindName(panelname) as SpinnerControl;
            spinner.Value = data[1];
            spinner.valueTxt = (data[1] - 60) + "dB";

            //time
            panelname = "Ducker_Time_" + duckerIndex;
            spinner = this.FindName(panelname) as SpinnerControl;
            // The time is read high byte first, so data[2]=1 and data[3]=4 give 260.
            spinner.Value = data[2] * 256 + data[3];

            //bypass
            panelname = "Ducker_Bypass_" + duckerIndex;
            CSwitcher switcher = this.FindName(panelname) as CSwitcher;
            switcher.IsSelected = (data[4] == 1);

        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Refreshing on load makes the controls show data that changed while the page was not
            // displayed.
            updateWholePage();
        }

        private void updateWholePage()
        {
            // Both the outputs and the duckers number 8, so the loop index serves as the output
            // index for priorities and as the ducker index for parameters.
            for (int i = 0; i < 8; i++)
            {
                updateSinglePriorityFromData(i);
                updateDuckerParameterFromData(i);
            }
        }
    }
}
