using System.Globalization;
using System.Windows;

namespace MatrixSystemEditor
{
    /// <summary>
    /// 输入设备ID (hex, up to 4 digits) for a device added by hand. ShowDialog returns true with
    /// devID set, or false on Cancel.
    /// </summary>
    public partial class InputHexDialog : Window
    {
        public int devID;

        public InputHexDialog()
        {
            InitializeComponent();
            edInput.Focus();
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(edInput.Text.Trim(), NumberStyles.AllowHexSpecifier, null, out devID))
            {
                erLb.Text = "Please input a hex device ID (0 - FFFF).";
                return;
            }
            DialogResult = true;
        }
    }
}
