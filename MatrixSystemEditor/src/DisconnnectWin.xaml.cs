using System.ComponentModel;
using System.Windows;

namespace MatrixSystemEditor
{
    /// <summary>
    /// 断开连接提示. MainWindow keeps one instance and shows it at every disconnect, so it hides
    /// instead of closing; hiding also ends ShowDialog.
    /// </summary>
    public partial class DisconnnectWin : Window
    {
        public DisconnnectWin()
        {
            InitializeComponent();
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
