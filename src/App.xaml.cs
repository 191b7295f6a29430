using System.Windows;

namespace ralletia
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            log4net.Config.XmlConfigurator.Configure();     // App.config 中的日志设置: 程序目录下的 ralletia.log
            base.OnStartup(e);
        }
    }
}
