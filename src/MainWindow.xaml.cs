/*
 * Polls the device at the configured address and port on a one-shot timer and drives the startup,
 * shutdown and self-test sequences from each reply. Each tick runs ls.Exchange on the timer
 * thread, then passes the reply to ls.Receive and runs Advance on the UI thread, and only then
 * restarts the timer, so exchanges never overlap. Startup, Shutdown and SelfTest reset the
 * progress value, pick a sequence's first step and open WinStartup modally. Advance then moves
 * each active sequence on by comparing read-back values with targets and raising Set flags on ls.
 */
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
        /// <summary>
        /// Static so that every page, WinStartup and the static sequence methods share this one
        /// instance; the pages bind to MainWindow.ls directly.
        /// </summary>
        public static LaserController ls = new LaserController();
        public static int RetryTimes;                   // 登录失败次数
        public static LsrStartupStep m_lsrStartupStep;
        public static LsrShutdownStep m_lsrShutdownStep;
        public static LsrSelfTestStep m_lsrSelfTestStep;
        public static MoveUpdate m_muSet;               // 电机命令由通讯立即发出, 始终 muIdle

        /// <summary>
        /// Used as the ConverterParameter of the two single-move radio buttons, each bound to
        /// SMStep through EnumToBoolConverter.
        /// </summary>
        public enum MoveSpeedLevel
        {
            Near,
            Speed,
        }

        /// <summary>
        /// AutoReset is false, so the handler restarts the timer itself after each exchange; the
        /// next interval counts from the end of the previous one.
        /// </summary>
        private readonly Timer _tmComm = new Timer { AutoReset = false };

        public MainWindow()
        {
            InitializeComponent();
            ls.OpenParam();
            spStatus.DataContext = ls;

            // CommDelay is read once here; a later change to it does not affect the running timer.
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
            // Invoke blocks the timer thread until Receive and Advance finish on the UI thread,
            // which keeps ls from being written from two threads.
            Dispatcher.Invoke(() =>
            {
                ls.Receive(strReply);
                Advance();
            });
            _tmComm.Start();
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            new WinLogin { Owner = this }.ShowDialog();
            // Relies on the UsrLvl ordering: ulEng and every level above it show the parameter and
            // engineering tabs, while only ulSu shows the advanced tab.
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
            // A self-test stopped before ssModeOff is dropped at once, but from ssModeOff on it
            // keeps running until ssNull.
            if (m_lsrSelfTestStep != LsrSelfTestStep.ssModeOff)
            {
                m_lsrSelfTestStep = LsrSelfTestStep.ssNull;
            }
        }

        private static void ShowStartup()
        {
            new WinStartup { Owner = Application.Current.MainWindow }.ShowDialog();
        }

        private static DateTime m_dtStep;               // 当前步骤开始的时间

        /// <summary>
        /// 每次通讯后推进开机, 关机, 自检步骤; 标志在下次通讯时发出
        /// </summary>
        private static void Advance()
        {
            // 开关读回与目标不同时请求翻转, 相同时进入下一步
            bool Reach(bool bRead, bool bWanted, ref bool bSet)
            {
                // The Set flag is only ever raised here, never cleared, so the request repeats on
                // every poll until the read-back matches.
                if (bRead != bWanted)
                    bSet = true;
                return bRead == bWanted;
            }
            // m_dtStep is stamped when the previous step completes, so at ssIpTh this waits
            // ParamTip seconds after the ssIp current was requested.
            bool Waited(float fSeconds) => (DateTime.Now - m_dtStep).TotalSeconds >= fSeconds;

            bool bNext = false;
            switch (m_lsrStartupStep)
            {
                case LsrStartupStep.ssDio:   bNext = Reach(ls.Dio, ls.ParamDio, ref ls.SetDio); break;
                case LsrStartupStep.ssExt:   bNext = Reach(ls.QsExt, ls.ParamExt, ref ls.SetQsExt); break;
                case LsrStartupStep.ssQs:    bNext = Reach(ls.Qs, ls.ParamQs, ref ls.SetQs); break;
                case LsrStartupStep.ssSht:   bNext = Reach(ls.Sht, ls.ParamSht, ref ls.SetSht); break;
                // The assignment yields true, so these steps raise their flag and advance in the
                // same poll without waiting for a read-back.
                case LsrStartupStep.ssPwm:   bNext = ls.SetPwmW = true; break;
                case LsrStartupStep.ssPrf:   bNext = ls.SetPrfW = true; break;
                case LsrStartupStep.ssIp:    ls.IdiW = ls.ParamIp; bNext = ls.SetIdiW = true; break;
                case LsrStartupStep.ssIpTh:  bNext = Waited(ls.ParamTip); break;
                case LsrStartupStep.ssIdi:   ls.IdiW = ls.ParamIdi; bNext = ls.SetIdiW = true; break;
                case LsrStartupStep.ssIdiTh: bNext = Waited(ls.ParamTidi); break;
            }
            if (bNext)
            {
                m_dtStep = DateTime.Now;
                // Progress is the finished step's value as an integer percentage of ssIdiTh; if
                // ssIdiTh were 10, finishing step 3 gives 3 * 100 / 10 = 30, and finishing ssIdiTh
                // gives exactly 100.
                ls.StartupStep = (int)m_lsrStartupStep * 100 / (int)LsrStartupStep.ssIdiTh;
                // Adding 1 moves to the next step, so the enum steps must be consecutive and in
                // execution order.
                m_lsrStartupStep = (m_lsrStartupStep == LsrStartupStep.ssIdiTh) ? LsrStartupStep.ssNull : m_lsrStartupStep + 1;
            }

            bNext = false;
            switch (m_lsrShutdownStep)
            {
                case LsrShutdownStep.ssIdi: ls.IdiW = ls.ParamIdi; bNext = ls.SetIdiW = true; break;
                case LsrShutdownStep.ssDio: bNext = Reach(ls.Dio, false, ref ls.SetDio); break;
                case LsrShutdownStep.ssExt: bNext = Reach(ls.QsExt, false, ref ls.SetQsExt); break;
                case LsrShutdownStep.ssQs:  bNext = Reach(ls.Qs, false, ref ls.SetQs); break;
                case LsrShutdownStep.ssSht: bNext = Reach(ls.Sht, false, ref ls.SetSht); break;
            }
            if (bNext)
            {
                ls.StartupStep = (int)m_lsrShutdownStep * 100 / (int)LsrShutdownStep.ssSht;
                m_lsrShutdownStep = (m_lsrShutdownStep == LsrShutdownStep.ssSht) ? LsrShutdownStep.ssNull : m_lsrShutdownStep + 1;
            }

            bNext = false;
            switch (m_lsrSelfTestStep)
            {
                case LsrSelfTestStep.ssQsExt:    bNext = Reach(ls.QsExt, true, ref ls.SetQsExt); break;
                case LsrSelfTestStep.ssMode:     bNext = Reach(ls.Mode, true, ref ls.SetMode); break;
                case LsrSelfTestStep.ssModeDone:
                    // 只执行一次, 之后等待 WinStartup 的按钮置 ssModeOff
                    if (ls.StartupStep != 100)
                    {
                        ls.IdiW = 0;
                        ls.SetIdiW = true;
                        ls.StartupStep = 100;
                    }
                    break;
                case LsrSelfTestStep.ssModeOff:  bNext = Reach(ls.Mode, false, ref ls.SetMode); break;
                case LsrSelfTestStep.ssQsExtOff: bNext = Reach(ls.QsExt, false, ref ls.SetQsExt); break;
            }
            if (bNext)
            {
                m_lsrSelfTestStep = (m_lsrSelfTestStep == LsrSelfTestStep.ssQsExtOff) ? LsrSelfTestStep.ssNull : m_lsrSelfTestStep + 1;
            }
        }
        #endregion

        public class BoolToCanvasVisibility : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The value must be a boxed bool. Hidden, unlike Collapsed, keeps the canvas's
                // layout space.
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
                // Equals on the boxed enum is true only when the parameter has the same enum type
                // and value, so exactly one radio button shows as checked.
                return value.Equals(parameter);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Unchecking a radio button returns DoNothing, so only the newly checked button
                // writes its level back to the source.
                return (bool)value ? parameter : Binding.DoNothing;
            }
        }
    }
}
