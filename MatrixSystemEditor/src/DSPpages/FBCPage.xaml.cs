using Lib.Controls;
using MatrixSystemEditor.common;
using System.Linq;
using System.Windows.Controls;

namespace MatrixSystemEditor.DSPpages
{
    /// <summary>
    /// The feedback canceller: the matrix switches of its two units, its settings, and its 24
    /// filters with their state. The device has no command for these, so the page only shows them.
    /// </summary>
    public partial class FBCPage : Page
    {
        private CSwitcher[] switchers = new CSwitcher[40];
        private CSwitcher[] leds = new CSwitcher[24];
        private TextBlock nextText = new TextBlock();

        public FBCPage()
        {
            InitializeComponent();
            for (int i = 0; i < 40; i++)
            {
                switchers[i] = new CSwitcher() { Content = (i % 20 + 1).ToString(), Margin = new System.Windows.Thickness(1) };
                switcherGrid.Children.Add(switchers[i]);
            }
            for (int i = 0; i < 24; i++)
            {
                leds[i] = new CSwitcher() { Content = (i + 1).ToString(), Margin = new System.Windows.Thickness(1) };
                ledGrid.Children.Add(leds[i]);
            }
            ledGrid.Children.Add(nextText);
        }

        public PageLeveII.DSPPage ParentWindow { get; set; }

        /// <summary>
        /// Matrix rows 20 and 21, past the sub-matrix's 20, are read as the inputs of the two FBC
        /// units (one clear flag each); a switch is on where a channel's level in the row is not 0.
        /// </summary>
        public void updateWholeFBCMatrixSwitcher_fromData()
        {
            for (int i = 0; i < 40; i++)
            {
                switchers[i].IsSelected = CMatrixData.matrixData.m_A8Cover.m_matrixAry[20 + i / 20][i % 20] != 0;
            }
        }

        public void updateFBCSetting_fromData()
        {
            settingText.Text = string.Format("Parameters  {0}    Clear  {1}",
                string.Join(" ", CMatrixData.matrixData.m_A8Cover.m_FbcParam), string.Join(" ", CMatrixData.matrixData.m_A8Cover.m_FBCClearFlag));
        }

        public void updateFBCLedStatus(byte nextStep)
        {
            for (int i = 0; i < 24; i++)
            {
                leds[i].IsSelected = CMatrixData.matrixData.m_A8Cover.m_FbcFilterStatus[i] != 0;
            }
            nextText.Text = "Next " + nextStep;
        }

        public void fbcDrawEQ()
        {
            filterList.ItemsSource = Enumerable.Range(0, 24).Select(i =>
            {
                var p = CMatrixData.matrixData.m_A8Cover.paramOfFBCEQ(i);
                return string.Format("Filter {0}:  {1} Hz,  {2:0.###} dB,  Q {3},  state {4}",
                    i + 1, p.Freq, p.Gain, p.QValue, CMatrixData.matrixData.m_A8Cover.m_FbcFilterStatus[i]);
            }).ToArray();
        }

        public void updateFBCPage_fromData()
        {
            updateFBCSetting_fromData();
            updateFBCLedStatus(CMatrixData.matrixData.m_A8Cover.m_fbcNextStep);
            fbcDrawEQ();
        }
    }
}
