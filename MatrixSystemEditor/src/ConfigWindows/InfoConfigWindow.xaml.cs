/*
 * Dialog that edits one text value, a device name or device ID. The caller sets Type and oldlInfo
 * before showing it; on load the input length is capped by Type and the old value is prefilled.
 * Submitting refuses any text containing '-'; otherwise it stores the text in newlInfo and closes
 * with DialogResult true, while exit closes with false.
 */
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Input;
using MatrixSystemEditor.common;

namespace MatrixSystemEditor.ConfigWindows
{
    /// <summary>
    /// InfoConfigWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InfoConfigWindow : MetroWindow
    {

        public int DeviceID;
        public string oldlInfo;
        public string newlInfo;
        /// <summary>
        /// Read in Window_Loaded, so it must be set before the window is shown.
        /// </summary>
        public InfoType Type = InfoType.DeviceNameType;
        public InfoConfigWindow()
        {
            InitializeComponent();
        }

        private void edInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (edInput.Text.Contains("-"))
            {
                erLb.Text = "Preset name can not contains '-'.";
                return;
            }
            erLb.Text = "";
        }

        private void exitBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void SubmitBtn_Click(object sender, RoutedEventArgs e)
        {
            if (edInput.Text.Contains("-"))
            {
                erLb.Text = "Preset name can not contains '-'.";
                return;
            }
            erLb.Text = "";
            // Set only on a successful submit, so the caller should read it only when the dialog
            // returns true.
            newlInfo = edInput.Text;
            DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any other type leaves MaxLength unchanged.
            if (Type == InfoType.DeviceNameType)
            {
                edInput.MaxLength = 16;
            }
            else if (Type == InfoType.DevcieIDType)
            {
                edInput.MaxLength = 4;
            }
                edInput.Text = oldlInfo;
            edInput.Focus();
        }
    }
}
