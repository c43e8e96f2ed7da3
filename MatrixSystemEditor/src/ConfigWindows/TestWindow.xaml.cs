/*
 * Debug window with three text boxes that collect outgoing bytes as hex and incoming text, each
 * with its own clear handler. setSendText moves its work onto the UI thread through the
 * dispatcher. The two receive setters write to their boxes directly, so callers must already be on
 * the UI thread.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Net.Sockets;


using CommLibrary;
using MatrixSystemEditor.Scanner;

namespace MatrixSystemEditor.ConfigWindows
{
    /// <summary>
    /// TestWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TestWindow : Window
    {

        public TestWindow()
        {
			InitializeComponent();
        }

        private void ClearSend(object sender, RoutedEventArgs e)
        {
            Send.Clear();
        }

        private void ClearReceive(object sender, RoutedEventArgs e)
        {
            Receive.Clear();
        }

        private void ClearRecall(object sender, RoutedEventArgs e)
        {
            ReceiveRecall.Clear();
        }

        public void setSendText(byte[] data)
        {
            // BeginInvoke queues the formatting asynchronously, so this can be called from a
            // network thread and returns before the text appears.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                StringBuilder datastring = new StringBuilder();
                foreach (byte b in data)
                {
                    // Each byte becomes two uppercase hex digits plus a space, so {0x01, 0xAB}
                    // adds the line "01 AB " with a trailing space.
                    datastring.Append(b.ToString("X2"));
                    datastring.Append(" ");
                }
                Send.Text += datastring + "\n";
            }));
        }

        public void setReceiveText(string text )
        {
            // Text only ever accumulates at the end, until ClearReceive empties the box.
            Receive.Text += text + "\n";
        }

        public void setReceiveRecallText(string text)
        {
            ReceiveRecall.Text += text + "\n";
        }
    }

}
