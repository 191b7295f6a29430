/*
 * A password-change dialog that compares the old password with StrPwdOrg and requires the two new
 * entries to match. It then exposes the result through StrPwdNew and Passed for whoever opened it.
 */
using System.Windows;

namespace ralletia
{
    /// <summary>
    /// WinPwd.xaml 的交互逻辑
    /// </summary>
    public partial class WinPwd : Window
    {
        #region 属性
        public string StrPwdOrg { get => m_strPwdOrg; set => m_strPwdOrg = value; }
        public string StrPwdOld { get => m_strPwdOld; set => m_strPwdOld = value; }
        public string StrPwdNew { get => m_strPwdNew; set => m_strPwdNew = value; }
        public string PwdNew2   { get => m_strPwdNew2; set => m_strPwdNew2 = value; }
        public bool Passed      { get => m_bPassed; set => m_bPassed = value; }

        private string m_strPwdOld;
        private string m_strPwdNew;
        private string m_strPwdNew2;
        private bool m_bPassed;
        #endregion

        /// <summary>
        /// This is the comparison target until a caller assigns StrPwdOrg.
        /// </summary>
        private string m_strPwdOrg = "<DEFAULT_PASSWORD>";              // XML 文件中错的默认密码

        public WinPwd()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (LaserController.PwdMatch(StrPwdOrg, pwdOld.Password))
            {
                // This is plain string equality, so two empty new entries are accepted.
                if (pwdNew.Password == pwdNew2.Password)
                {
                    MessageBox.Show("密码修改成功!");
                    StrPwdNew = pwdNew.Password;
                    // Passed stays false on cancel or on any failed check, so a caller can tell
                    // whether StrPwdNew holds a fresh value.
                    m_bPassed = true;
                    Close();
                }
                else
                {
                    MessageBox.Show("两次输入的密码不一致!");
                }
            }
            else
            {
                MessageBox.Show("旧密码输入不正确");
            }
        }
    }
}
