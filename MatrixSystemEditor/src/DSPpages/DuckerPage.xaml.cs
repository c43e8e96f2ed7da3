using MatrixSystemEditor.common;
using System.Linq;
using System.Windows.Controls;

namespace MatrixSystemEditor.DSPpages
{
    /// <summary>
    /// The older ducker page: the eight duckers' parameters and the ducker mixer of the 24
    /// channels. DSPPage builds it but shows DuckerPageNew, where the parameters are edited.
    /// </summary>
    public partial class DuckerPage : Page
    {
        public DuckerPage()
        {
            InitializeComponent();
        }

        public PageLeveII.DSPPage ParentWindow { get; set; }

        public void updateDuckerParameters_fromData()
        {
            // The same units as DuckerPageNew: threshold offset 80, depth offset 60, release by table.
            duckerParamList.ItemsSource = Enumerable.Range(0, 8).Select(i =>
            {
                int[] p = CMatrixData.matrixData.m_A8Cover.m_duckerParameters[i];
                return string.Format("Ducker {0}:  threshold {1}dB,  depth {2}dB,  release {3},  {4}",
                    i + 1, p[0] - 80, p[1] - 60, CFinal.strDuck_Release[p[4]], p[5] == 1 ? "Bypass" : "On");
            }).ToArray();
        }

        public void updateDuckerMixer()
        {
            // Per channel: the channel the BGM is inserted on (high nibble) and the channel type (low nibble).
            duckerMixerList.ItemsSource = Enumerable.Range(0, 24).Select(ch => string.Format("{0}:  insert {1},  type {2}",
                CMatrixData.matrixData.m_A8Cover.nameOfChannel(ch), CMatrixData.matrixData.m_A8Cover.m_DuckerSourch[ch],
                CMatrixData.matrixData.m_A8Cover.m_DuckerBgm[ch])).ToArray();
        }
    }
}
