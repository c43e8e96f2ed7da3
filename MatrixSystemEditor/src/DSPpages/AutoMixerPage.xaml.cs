using MatrixSystemEditor.common;
using System.Linq;
using System.Windows.Controls;

namespace MatrixSystemEditor.DSPpages
{
    /// <summary>
    /// The automixer's settings and its channel selection. The device has no command for these,
    /// so the page only shows them.
    /// </summary>
    public partial class AutoMixerPage : Page
    {
        public AutoMixerPage()
        {
            InitializeComponent();
        }

        public PageLeveII.DSPPage ParentWindow { get; set; }

        public void updateAutoMixerParam_fromData()
        {
            var p = CMatrixData.matrixData.m_A8Cover.autoMixerParam;
            paramText.Text = string.Format("Power {0},  Attack {1},  Release {2},  Havg Tau {3}",
                p.autoPower, p.autoAttack, p.autoRelease, p.autoHavgTau);
        }

        public void updateAutoMixerCHSelect_fromData()
        {
            chSelectList.ItemsSource = Enumerable.Range(0, 24).Select(ch => string.Format("{0}:  {1}",
                CMatrixData.matrixData.m_A8Cover.nameOfChannel(ch), CMatrixData.matrixData.m_A8Cover.m_autoMixerCHSelect[ch])).ToArray();
        }
    }
}
