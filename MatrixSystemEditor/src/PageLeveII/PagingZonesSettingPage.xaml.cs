using System.Windows.Controls;

namespace MatrixSystemEditor.PageLeveII
{
    /// <summary>
    /// DeviceConfigPage builds this page and hands it its window, but never shows it and asks it
    /// for nothing more, so it has nothing to show.
    /// </summary>
    public partial class PagingZonesSettingPage : Page
    {
        public PaageLeveI.DeviceConfigPage _parentwin;

        public PagingZonesSettingPage()
        {
            InitializeComponent();
        }
    }
}
