/*
 * Dialog that edits the static multicast address and port held on NetUdpClient. Window_Loaded
 * fills the two boxes from the current static values. Submit checks that the port is within
 * 0–65535, then writes both values. When not in TCP mode, it also calls ReceiveMulticast on the
 * shared client so that receiving switches to the new group.
 */
using System.Windows;
using System.Windows.Controls;
using System.Net;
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
           // The port is checked before anything is stored, so a bad port changes nothing. The
           // dialog stays open after submit.
           int port;
           if (!int.TryParse(targetPort.Text, out port) || port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort)
           {
               MessageBox.Show("Invalid port!");
               return;
           }
           MatrixSystemEditor.Scanner.NetUdpClient.mulcaticastIP =  targetIP.Text;
           MatrixSystemEditor.Scanner.NetUdpClient.mulcaticasPort = port;
           // 接收也改用新的组播地址与端口
           if (!MatrixSystemEditor.common.CMatrixData.IsTcpMode)
           {
               MatrixSystemEditor.Scanner.NetUdpClient.netUdpClient.ReceiveMulticast();
           }
        }

        private void exitBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closing does not store anything, so edits that were never submitted are discarded.
            Close();
         }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The boxes are refilled from the static fields on each load, so reopening the dialog
            // shows the last submitted values.
            targetIP.Text = MatrixSystemEditor.Scanner.NetUdpClient.mulcaticastIP;
            targetPort.Text = MatrixSystemEditor.Scanner.NetUdpClient.mulcaticasPort.ToString();
        }
    }

}
