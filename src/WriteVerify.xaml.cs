/*
 * A dialog that turns a typed code into four network-order UInt16 words in VerifyCode for the
 * caller, and closes with DialogResult true on non-empty input.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ralletia
{
    /// <summary>
    /// WriteVerify.xaml 的交互逻辑
    /// </summary>
    public partial class WriteVerify : Window
    {
        // 写修正系数时的验证长度
        public UInt16[] VerifyCode = new UInt16[4];

        public WriteVerify()
        {
            InitializeComponent();
            pwdNow.Focus();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (pwdNow.Password != "")
            {
                Array.Clear(MainWindow.ls.CtVerifyCode, 0, MainWindow.ls.CtVerifyCode.Length);

                // Each char is cast to a byte, keeping only its low 8 bits, and at most 8 bytes
                // are used because VerifyCode holds 4 words of 2 bytes each.
                byte[] byteVerifyCode = pwdNow.Password.Select(c => (byte)c).ToArray();             // 从验证密码中读出最多8个字节构成验证码 （注：验证吗最大8次，一个字符1字节）
                int nByteSize = (byteVerifyCode.Length > 8 ? 8 : byteVerifyCode.Length);

                // Offsets and count are in bytes, so the bytes fill the words in memory order.
                Buffer.BlockCopy(byteVerifyCode, 0, VerifyCode, 0, nByteSize);
                for (int i = 0; i < VerifyCode.Length; i++)         // 字节序转捯网络字节序
                {
                    // BitConverter follows host byte order, so on a little-endian host "AB" first
                    // gives 0x4241 and the swap yields 0x4142.
                    byte[] tmp = BitConverter.GetBytes(VerifyCode[i]);
                    Array.Reverse(tmp);
                    VerifyCode[i] = BitConverter.ToUInt16(tmp, 0);
                }

                // Setting DialogResult closes the window, and it requires the window to have been
                // shown with ShowDialog.
                DialogResult = true;             // 因为设置了Dialog属性，加载是以Dialog方式加载后，带回调函数
            }
            else
            {
                MessageBox.Show("验证码不能为空");
                pwdNow.Focus();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void PwdNow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)           // 回车
            {
                btnOk.Focus();
            }
        }
    }
}
