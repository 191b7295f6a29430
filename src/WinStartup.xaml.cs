/*
 * A startup progress window bound to the shared MainWindow.ls that can be closed only through its
 * abort button, which calls MainWindow.Stop.
 */
using System.Windows;

namespace ralletia
{
    /// <summary>
    /// WinStartup.xaml 的交互逻辑
    /// </summary>
    public partial class WinStartup : Window
    {
        private bool bExit;

        public WinStartup()
        {
            InitializeComponent();
            spPgb.DataContext = MainWindow.ls;
        }

        private void Abort_Click(object sender, RoutedEventArgs e)
        {
            // Below step 100 the user must confirm the abort; otherwise a finished self-test mode
            // is switched back to off before stopping.
            if (MainWindow.ls.StartupStep < 100)
            {
                if (MessageBox.Show("是否中止开关机过程？", "中止", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
            }
            else if(MainWindow.m_lsrSelfTestStep == LsrSelfTestStep.ssModeDone)
            {
                MainWindow.m_lsrSelfTestStep = LsrSelfTestStep.ssModeOff;
            }

            MainWindow.Stop();
            bExit = true;
            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Any other close request, such as the title-bar button, is cancelled until bExit is
            // set.
            if (bExit)
                base.OnClosing(e);
            else
                e.Cancel = true;
        }
    }
}
