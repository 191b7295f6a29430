/*
 * User page whose grid binds to the shared MainWindow.ls. Its single power button either starts
 * the system or closes it by writing power fields on ls, and it logs and lists an alarm message
 * when closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ralletia.pages
{
    /// <summary>
    /// PageUser.xaml 的交互逻辑
    /// </summary>
    public partial class PageUser : Page
    {
        public static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public PageUser()
        {
            InitializeComponent();

            this.grdMain.DataContext = MainWindow.ls;
        }
        private void BtnPower_Click(object sender, RoutedEventArgs e)
        {
            // Only PREPARE_OVER and SHUTDOWNING take the start branch; every other state closes. A
            // time-only string parses to today's date at that time.
            if (MainWindow.ls.SysSte == SYSTEM_STE.PREPARE_OVER || MainWindow.ls.SysSte == SYSTEM_STE.SHUTDOWNING)
            {
                MainWindow.ls.PwrW = 1;
                MainWindow.ls.SetPwr = 2;
                MainWindow.ls.DtStartup = DateTime.Parse("00:02:30");		// 启动实际时间 150s
            }
            else
            {
                MainWindow.ls.PwrW = 0;
                MainWindow.ls.SetPwr = 1;
                MainWindow.ls.DtStartup = DateTime.Parse("00:00:30");
                Log.Info("系统关闭...");
                MainWindow.ls.AlmMsgLst.Add(new AlarmMessage
                {
                    Message = "系统关闭...",
                    Appeared = DateTime.Now
                });
            }
        }
    }
}
