/*
 * Shows a message text set through the write-only ContentString and closes from its button; any
 * close resets a shared CMatrixData flag.
 */
using System.Windows;
using MatrixSystemEditor.common;

namespace MatrixSystemEditor.ConfigWindows
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        public string ContentString
        {
            set { ContentMessage.Text = value; }
        }

        public MessageWindow()
        {
            InitializeComponent();
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // Cleared here rather than in Button_Click, so every way of closing the window resets
            // IsShowMessageWindow.
            CMatrixData.IsShowMessageWindow = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
