using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;


using CommLibrary;
using MatrixSystemEditor.Scanner;

namespace MatrixSystemEditor.ConfigWindows
{
    /// <summary>
    /// UdpCopnfigWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UdpCopnfigWindow : Window
    {

        public UdpCopnfigWindow()
        {
			InitializeComponent();
        }
        private void SubmitBtn_Click(object sender, RoutedEventArgs e)
        {
           // The IP is stored before the port is parsed, so a bad port throws after the IP has
           // already changed. The dialog stays open after submit.
           MatrixSystemEditor.Scanner.NetUdpClient.mulcaticastIP =  targetIP.Text;
           // int.Parse throws on empty, non-numeric or out-of-range input, and the port range is
           // not checked.
           MatrixSystemEditor.Scanner.NetUdpClient.mulcaticasPort = int.Parse( targetPort.Text);
           // 接收也改用新的组播地址与端口
           if (!MatrixSystemEditor.common.CMatrixData.IsTcpMode)
           {
               MatrixSystemEditor.Scanner.NetUdpClient.netUdpClient.ReceiveMulticast();
           }
        }

        private void exitBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
         }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The fields show the current static values, so reopening the dialog shows what was
            // last submitted.
            targetIP.Text = MatrixSystemEditor.Scanner.NetUdpClient.mulcaticastIP;
            targetPort.Text = MatrixSystemEditor.Scanner.NetUdpClient.mulcaticasPort.ToString();
        }
    }

}
