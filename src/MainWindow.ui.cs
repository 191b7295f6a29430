using System.IO; // StreamReader
using System.Net.NetworkInformation;
using System.Net.Sockets; // TCPClient
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using ralletia.pages;

namespace ralletia
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
    }
}
