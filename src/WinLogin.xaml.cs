/*
 * A login dialog that checks the typed password against the engineer password and then the
 * super-user password held on the shared MainWindow.ls. On a match it raises UserLevel, and it
 * counts failures in the static MainWindow.RetryTimes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralletia
{
    /// <summary>
    /// WinLogin.xaml 的交互逻辑
    /// </summary>
    public partial class WinLogin : Window
    {
        public WinLogin()
        {
            InitializeComponent();
            pwdNow.Focus();
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            // After seven failures the button silently does nothing, and only a successful login
            // here resets the counter.
            if (MainWindow.RetryTimes > 6)
            {
                return;
            }
            // The engineer password is tested first, so if both passwords are equal the user gets
            // engineer level.
            if (LaserController.PwdMatch(MainWindow.ls.StrPwdEng, pwdNow.Password))
            {
                MainWindow.ls.UserLevel = UsrLvl.ulEng;
                MainWindow.RetryTimes   = 0;
                Close();
            }
            else if (LaserController.PwdMatch(MainWindow.ls.StrPwdSu, pwdNow.Password))
            {
                MainWindow.ls.UserLevel = UsrLvl.ulSu;
                MainWindow.RetryTimes = 0;
                Close();
            }
            else
            {
                MessageBox.Show("密码输入不正确");
                MainWindow.RetryTimes++;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void PwdNow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)           // 回车
            {
                btnLogin.Focus();
            }
        }
    }
}
