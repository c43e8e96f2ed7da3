/*
 * Code-behind for the rename dialog. Focus starts in edInput, every text change runs
 * LConst.inputCheckValid16 on it, and OK raises onsubmitNewDeviceChangedEvent before closing.
 */
using System.Windows;
using System.Windows.Controls;
using MatrixSystemEditor.common;

namespace MatrixSystemEditor
{
    /// <summary>
    /// 修改设备名字: OK hands the dialog to onsubmitNewDeviceChangedEvent, which reads the name
    /// (edInput or getInputName), and closes it.
    /// </summary>
    public partial class CNewDeveName : Window
    {
        public delegate void submitNewDeviceChanged(object sender);
        public event submitNewDeviceChanged onsubmitNewDeviceChangedEvent;

        public CNewDeveName()
        {
            InitializeComponent();
            edInput.Focus();
        }

        public string getInputName()
        {
            // Leading and trailing spaces are removed from the result, while edInput.Text itself
            // keeps them.
            return edInput.Text.Trim();
        }

        private void edInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            LConst.inputCheckValid16(edInput);
        }

        private void submitBtn_Click(object sender, RoutedEventArgs e)
        {
            if (onsubmitNewDeviceChangedEvent != null)
            {
                onsubmitNewDeviceChangedEvent(this);
            }
            // DialogResult is set after the handler runs, so the handler can still read the box.
            // Setting DialogResult closes the window and requires it to have been shown with
            // ShowDialog.
            DialogResult = true;
        }
    }
}
