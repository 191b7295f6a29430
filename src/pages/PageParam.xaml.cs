/*
 * Lets the user edit, reload and save the targets and timings that Advance's startup and shutdown
 * sequences read from ls. The constructor binds four check boxes and eight text boxes two-way to
 * ls's Param properties. Save and Open hand off to ls, and Load copies the current read-back
 * values into the targets.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ralletia.pages
{
    /// <summary>
    /// PageParam.xaml 的交互逻辑
    /// </summary>
    public partial class PageParam : Page
    {
        public PageParam()
        {
            InitializeComponent();

            chkParmDio.SetBinding(CheckBox.IsCheckedProperty, new Binding("ParamDio") { Source = MainWindow.ls, Mode = BindingMode.TwoWay });  // Z相Dio使能
            chkParamQs.SetBinding(CheckBox.IsCheckedProperty, new Binding("ParamQs") { Source = MainWindow.ls, Mode = BindingMode.TwoWay });   // 前置EndLimit使能
            chkParamExt.SetBinding(CheckBox.IsCheckedProperty, new Binding("ParamExt") { Source = MainWindow.ls, Mode = BindingMode.TwoWay });  // 后置EndLimit使能
            chkParamSht.SetBinding(CheckBox.IsCheckedProperty, new Binding("ParamSht") { Source = MainWindow.ls, Mode = BindingMode.TwoWay });  //     关断使能

            // TextBox.Text bindings update the source when the box loses focus. Text that cannot
            // be converted to the property's type leaves the Param value unchanged.
            txtParamIdi.SetBinding(TextBox.TextProperty, new Binding("ParamIdi") { Source = MainWindow.ls, Mode = BindingMode.TwoWay });  // 待机电流
            txtParamIp.SetBinding(TextBox.TextProperty, new Binding("ParamIp") { Source = MainWindow.ls, Mode = BindingMode.TwoWay });  // 运动电流
            txtParamIacc.SetBinding(TextBox.TextProperty, new Binding("ParamIacc") { Source = MainWindow.ls, Mode = BindingMode.TwoWay });  // 加速电流/保持电流
            txtParamIdec.SetBinding(TextBox.TextProperty, new Binding("ParamIdec") { Source = MainWindow.ls, Mode = BindingMode.TwoWay });  // 减速电流

            // ParamTidi and ParamTip are the waits, in seconds, that Advance's ssIdiTh and ssIpTh
            // steps compare against.
            txtParamTidi.SetBinding(TextBox.TextProperty, new Binding("ParamTidi") { Source = MainWindow.ls, Mode = BindingMode.TwoWay });  // 待机 延时
            txtParamTip.SetBinding(TextBox.TextProperty, new Binding("ParamTip") { Source = MainWindow.ls, Mode = BindingMode.TwoWay });  // 运动 延时
            txtParamTacc.SetBinding(TextBox.TextProperty, new Binding("ParamTacc") { Source = MainWindow.ls, Mode = BindingMode.TwoWay });  // 加速 延时
            txtParamTdec.SetBinding(TextBox.TextProperty, new Binding("ParamTdec") { Source = MainWindow.ls, Mode = BindingMode.TwoWay });  // 减速 延时
        }

        private void BtnSaveParam_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SaveParam();
        }

        private void BtnOpenParam_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.OpenParam();
        }

        /// <summary>
        /// Takes the present switch states and IdiAuto as the new targets, so the next startup
        /// reproduces them. SaveParam is not called here.
        /// </summary>
        private void BtnLoadParam_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.ParamIdi = MainWindow.ls.IdiAuto;
            MainWindow.ls.ParamDio = MainWindow.ls.Dio;
            MainWindow.ls.ParamExt = MainWindow.ls.QsExt;
            MainWindow.ls.ParamSht = MainWindow.ls.Sht;
            MainWindow.ls.ParamQs = MainWindow.ls.Qs;
        }
    }
}
