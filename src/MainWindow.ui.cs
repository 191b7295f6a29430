using System;
using System.Globalization;
using System.IO; // StreamReader
using System.Net.NetworkInformation;
using System.Net.Sockets; // TCPClient
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

using ralletia.pages;

namespace ralletia
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public static LaserController ls = new LaserController();
        public static int RetryTimes;                   // 登录失败次数
        public static LsrStartupStep m_lsrStartupStep;
        public static LsrShutdownStep m_lsrShutdownStep;
        public static LsrSelfTestStep m_lsrSelfTestStep;
        public static MoveUpdate m_muSet;               // 电机命令由通讯立即发出, 始终 muIdle

        public enum MoveSpeedLevel
        {
            Near,
            Speed,
        }

        private readonly Timer _tmComm = new Timer { AutoReset = false };

        public MainWindow()
        {
            InitializeComponent();
            ls.OpenParam();
            spStatus.DataContext = ls;

            _tmComm.Interval = ls.CommDelay;
            _tmComm.Elapsed += TmComm_Elapsed;
            _tmComm.Start();
        }

        /// <summary>
        /// 在定时器线程上通讯, 读回的数值在界面线程上写入 ls
        /// </summary>
        private void TmComm_Elapsed(object sender, ElapsedEventArgs e)
        {
            string strReply = ls.Exchange(Properties.Settings.Default.LaserIp, Properties.Settings.Default.LaserPort);
            Dispatcher.Invoke(() => ls.Receive(strReply));
            _tmComm.Start();
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            new WinLogin { Owner = this }.ShowDialog();
            Visibility vEng = (ls.UserLevel >= UsrLvl.ulEng) ? Visibility.Visible : Visibility.Collapsed;
            tabParam.Visibility = vEng;
            tabEng.Visibility = vEng;
            tabAdv.Visibility = (ls.UserLevel == UsrLvl.ulSu) ? Visibility.Visible : Visibility.Collapsed;
        }

        #region 开关机 自检
        public static void Startup()
        {
            ls.StartupStep = 0;
            m_lsrStartupStep = LsrStartupStep.ssDio;
            ShowStartup();
        }

        public static void Shutdown()
        {
            ls.StartupStep = 0;
            m_lsrShutdownStep = LsrShutdownStep.ssIdi;
            ShowStartup();
        }

        public static void SelfTest()
        {
            ls.StartupStep = 0;
            m_lsrSelfTestStep = LsrSelfTestStep.ssQsExt;
            ShowStartup();
        }

        /// <summary>
        /// ssModeOff 时自检继续运行, 以便撤销已打开的开关
        /// </summary>
        public static void Stop()
        {
            m_lsrStartupStep = LsrStartupStep.ssNull;
            m_lsrShutdownStep = LsrShutdownStep.ssNull;
            if (m_lsrSelfTestStep != LsrSelfTestStep.ssModeOff)
            {
                m_lsrSelfTestStep = LsrSelfTestStep.ssNull;
            }
        }

        private static void ShowStartup()
        {
            new WinStartup { Owner = Application.Current.MainWindow }.ShowDialog();
        }
        #endregion

        public class BoolToCanvasVisibility : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return (bool)value ? Visibility.Visible : Visibility.Hidden;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        public class EnumToBoolConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value.Equals(parameter);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return (bool)value ? parameter : Binding.DoNothing;
            }
        }
    }
}
