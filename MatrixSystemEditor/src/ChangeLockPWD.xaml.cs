using System.Windows;
using MatrixSystemEditor.common;
using WPFLocalization;

namespace MatrixSystemEditor
{
    /// <summary>
    /// 设置锁密码: stores the new panel-lock password in the A8 cover; the caller sends it
    /// (sendCMD_WriteLockPWD) when ShowDialog returns true.
    /// </summary>
    public partial class ChangeLockPWD : Window
    {
        public ChangeLockPWD()
        {
            InitializeComponent();
            pwdBox.Focus();
        }

        private void pwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            LConst.inputPwdCheckValid4(pwdBox);
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            if (pwdBox.Password.Length == 0)
            {
                MessageBox.Show(LocalizationManager.ResourceManager.GetString("Passwordempty"), LocalizationManager.ResourceManager.GetString("Warning"));
                return;
            }
            CMatrixData.matrixData.m_A8Cover.setLockPWD(pwdBox.Password);
            DialogResult = true;
        }
    }
}
