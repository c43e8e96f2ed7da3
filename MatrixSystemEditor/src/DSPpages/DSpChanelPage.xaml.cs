/*
 * Draws read-only text and switches for one channel from CMatrixData.matrixData.m_A8Cover. Each
 * update method takes a channel number and draws only when it matches curChindex, so callers can
 * push updates for every channel and the page ignores all but the one on show.
 * switchPanelWithChannel must run first: it sets curChindex, hides the input-only panels for
 * channels 12 and up, and redraws the EQ.
 */
using MatrixSystemEditor.common;
using System.Windows;
using System.Windows.Controls;

namespace MatrixSystemEditor.DSPpages
{
    /// <summary>
    /// The Input/Output tab: the EQ, gate, compressor, delay, sensitivity, 48V and polarity of the
    /// one channel the DSP page has selected. The device has no command for these parameters, so
    /// the page only shows them.
    /// </summary>
    public partial class DSpChanelPage : Page
    {
        // The channel on show; data for any other channel is not drawn.
        private int curChindex;

        public DSpChanelPage()
        {
            InitializeComponent();
        }

        public PageLeveII.DSPPage ParentWindow { get; set; }

        public void switchPanelWithChannel(int ch)
        {
            curChindex = ch;
            // The channel name is read from the data model each time the channel changes.
            chNameText.Text = CMatrixData.matrixData.m_A8Cover.nameOfChannel(ch);
            // Gate, sensitivity and 48V exist on the inputs 0..11 only.
            Visibility inputOnly = ch < 12 ? Visibility.Visible : Visibility.Collapsed;
            inputPanel.Visibility = inputOnly;
            gatePanel.Visibility = inputOnly;
            // switchEQControl also redraws all ten EQ entries and the bypass switch for the new
            // channel.
            switchEQControl(ch);
        }

        public void switchEQControl(int ch)
        {
            // Inputs use bands 0..4 and the two crossovers; bands 5..7 are outputs only.
            for (int i = 5; i < 8; i++)
            {
                (this.FindName("eqText_" + i) as TextBlock).Visibility = ch < 12 ? Visibility.Collapsed : Visibility.Visible;
            }
            // Runs after the visibility pass, so the redraw fills the entries that are shown for
            // this channel.
            updateWholeEQControl_fromData(ch);
        }

        /// <summary>
        /// Refreshes every section for ch; each helper returns at once when ch is not on show.
        /// </summary>
        public void updateDspPage(int ch)
        {
            updateWholeEQControl_fromData(ch);
            updateNoiseJustControl_fromData(ch, 0);
            updateNoiseJustControl_fromData(ch, 1);
            updateDelay_fromData(ch);
            updateSensitivity(ch);
            updateDC48V(ch);
            updatePolarity(ch);
        }

        public void updateWholeEQControl_fromData(int ch)
        {
            // eqIndex runs from 0 to 9, and each index is drawn into the TextBlock named eqText_
            // followed by that index.
            for (int i = 0; i < 10; i++)
            {
                updateEQPart_fromData(ch, i);
            }
            // The bypass switch checks the channel itself because updateEQPart_fromData only
            // covers the ten text entries.
            if (ch == curChindex)
            {
                eqBypassSw.IsSelected = CMatrixData.matrixData.m_A8Cover.m_ChanelEdit[ch].eqAll_bypas == 1;
            }
        }

        public void updateEQPart_fromData(int ch, int eqIndex)
        {
            if (ch != curChindex)
            {
                return;
            }
            // paramOfEQ takes the band index first and the channel second. The gain format shows
            // at most one decimal, e.g. 3.0 prints as 3 and -2.5 as -2.5.
            var p = CMatrixData.matrixData.m_A8Cover.paramOfEQ(eqIndex, ch);
            (this.FindName("eqText_" + eqIndex) as TextBlock).Text = string.Format("EQ {0}:  type {1},  {2} Hz,  {3:0.#} dB,  Q {4},  {5}",
                eqIndex + 1, p.TypeFilter, p.Freq, p.Gain, p.QValue, p.ByPass == 1 ? "Bypass" : "On");
        }

        /// <summary>kind 0 is the expander/gate of an input, kind 1 the compressor.</summary>
        public void updateNoiseJustControl_fromData(int ch, int kind)
        {
            if (ch != curChindex)
            {
                return;
            }
            var ed = CMatrixData.matrixData.m_A8Cover.m_ChanelEdit[ch];
            // kind 0 reads gateExpData and any other value reads dynLimitData.
            if (kind == 0)
            {
                gateText.Text = string.Format("Threshold {0},  Attack {1},  Release {2},  Ratio {3},  {4}",
                    ed.gateExpData.limit_threshold, ed.gateExpData.limit_attack, ed.gateExpData.limit_release,
                    ed.gateExpData.limit_ratio, ed.gateExpData.limit_bypas == 1 ? "Bypass" : "On");
            }
            else
            {
                compText.Text = string.Format("Threshold {0},  Attack {1},  Release {2},  Ratio {3},  Gain {4},  {5}",
                    ed.dynLimitData.limit_threshold, ed.dynLimitData.limit_attack, ed.dynLimitData.limit_release,
                    ed.dynLimitData.limit_ratio, ed.dynLimitData.limit_gain, ed.dynLimitData.limit_bypas == 1 ? "Bypass" : "On");
            }
        }

        public void updateDelay_fromData(int ch)
        {
            if (ch != curChindex)
            {
                return;
            }
            var ed = CMatrixData.matrixData.m_A8Cover.m_ChanelEdit[ch];
            // delayPower 1 shows On and any other value shows Off; the time is printed as stored.
            delayText.Text = string.Format("Delay {0}  {1}", ed.delayPower == 1 ? "On" : "Off", ed.delayTime);
        }

        public void updateSensitivity(int ch)
        {
            if (ch == curChindex)
            {
                sensText.Text = "Sensitivity " + CMatrixData.matrixData.m_A8Cover.m_ChanelEdit[ch].sensitivityindex;
            }
        }

        public void updateDC48V(int ch)
        {
            if (ch == curChindex)
            {
                // Only a flag value of 1 selects the switch; every other value shows it off.
                dc48vSw.IsSelected = CMatrixData.matrixData.m_A8Cover.m_ChanelEdit[ch].DC48VFlag == 1;
            }
        }

        public void updatePolarity(int ch)
        {
            if (ch == curChindex)
            {
                // invert 1 selects the polarity switch; any other value clears it.
                polaritySw.IsSelected = CMatrixData.matrixData.m_A8Cover.m_ChanelEdit[ch].invert == 1;
            }
        }

        /// <summary>The compressor meter of the channel on show, 0..16.</summary>
        public void updateDynMeter(int value0to16)
        {
            // There is no channel check here, because the meter always belongs to the channel on
            // show.
            compMeter.posvalue = value0to16;
        }

        public void updateCurrentChanelExpGateMeter()
        {
            // igateExpMeterLedValue holds the 12 inputs only.
            if (curChindex < 12)
            {
                // Output channels leave the gate meter at its last position.
                gateMeter.posvalue = CMatrixData.matrixData.m_A8Cover.igateExpMeterLedValue[curChindex];
            }
        }
    }
}
