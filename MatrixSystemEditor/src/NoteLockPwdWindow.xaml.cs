using System.ComponentModel;
using System.Windows;
using MatrixSystemEditor.common;
using WPFLocalization;

namespace MatrixSystemEditor
{
    /// <summary>
    /// 锁密码提示: DSPPage shows it (Owner = MainWindow, which it disabled) whenever the A8 is
    /// locked, and shows the same instance again, so it hides instead of closing.
    /// </summary>
    public partial class NoteLockPwdWindow : Window
    {
        public NoteLockPwdWindow()
        {
            InitializeComponent();
        }

        private void pwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            LConst.inputPwdCheckValid4(pwdBox);
        }

        private void unlockBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!NoteLockPwd.unlock(CMatrixData.matrixData.m_A8Cover, pwdBox.Password))
            {
                MessageBox.Show(LocalizationManager.ResourceManager.GetString("Wrongpassword"), LocalizationManager.ResourceManager.GetString("Warning"));
                return;
            }
            // the device keeps the lock flag too, so the cleared flag goes out as the lock button sends the set one
            if (CMatrixData.isConnected())
            {
                SendAction.Echo(() =>
                {
                    CMatrixData.matrixData.sendCMD_WriteLockPWD();
                }, 3);
            }
            pwdBox.Clear();
            if (Owner != null)
            {
                Owner.IsEnabled = true;
            }
            Hide();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }

    /// <summary>
    /// The unlock rule of the lock prompt: the stored (or master) password clears the lock flag.
    /// </summary>
    public static class NoteLockPwd
    {
        public static bool unlock(IOMatrixA8 a8, string strPWD)
        {
            if (!a8.isLockPwdRight(strPWD))
            {
                return false;
            }
            a8.lockFlag = 0;
            return true;
        }
    }
}
