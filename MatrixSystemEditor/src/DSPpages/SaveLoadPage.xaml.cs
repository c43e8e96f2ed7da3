using MatrixSystemEditor.common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MatrixSystemEditor.DSPpages
{
    /// <summary>
    /// The preset tab: the device's preset names, and the memory export to a file and import
    /// from one. A memory is 25 packages, the current scene and the 24 presets.
    /// </summary>
    public partial class SaveLoadPage : Page
    {
        public SaveLoadPage()
        {
            InitializeComponent();
        }

        public PageLeveII.DSPPage ParentWindow { get; set; }

        /// <summary>True while a memory goes to or comes from the device: the sprocket turns and
        /// neither transfer can be started again.</summary>
        public bool isLoadingMemory
        {
            set
            {
                memSpin.IsIndeterminate = value;
                memSpin.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                btnExport.IsEnabled = !value;
                btnImport.IsEnabled = !value;
            }
        }

        public void refreshPresetListBox()
        {
            presetList.ItemsSource = Enumerable.Range(1, 24).Select(i => CMatrixData.matrixData.m_A8Cover.nameOfPresetIndex(i)).ToArray();
        }

        public void beginExportRateKnob()
        {
            memProgress.Value = 0;
            isLoadingMemory = true;
        }

        public void stopAllSprocketRotating()
        {
            isLoadingMemory = false;
        }

        /// <summary>tag is the package the device has sent, 0..24.</summary>
        public void processExport(int tag)
        {
            showMemoryRate(tag);
        }

        /// <summary>tag is the package the device has taken, 0..24, or 0xFF when the resends gave up.</summary>
        public void processImport(int tag)
        {
            showMemoryRate(tag);
        }

        private void showMemoryRate(int tag)
        {
            memProgress.Value = tag <= 24 ? tag + 1 : 0;
            if (tag >= 24)
            {
                stopAllSprocketRotating();
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Only a device on line has a memory to read. Each reply (102) is stored by MainWindow,
            // which asks for the next package; DSPPage offers to save the file after package 24.
            if (!CMatrixData.isConnected() || CMatrixData.matrixData.m_A8Cover.IsLocalDevice)
            {
                return;
            }
            beginExportRateKnob();
            ParentWindow.ackTimer.Stop();
            ParentWindow.onLineCheckCounter = 0;
            CMDSender.sendMSG_noteto_MainWindow(new byte[1], LConst.PCMD_NotifACKStatus);
            CMatrixData.matrixData.clearMemoryRead();
            CMatrixData.matrixData.sendCMD_exportMemoryDataToLocal(0);
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.loadMemory_fromLocal();
        }
    }
}
