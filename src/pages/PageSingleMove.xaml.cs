/*
 * Starts a single move and picks its speed level. Canvas visibility follows bSingleMoveEnable, and
 * the button hides while bSingleMoveBusy is set, refreshed on each SingleMoveChanged event. The
 * two radio buttons write their MoveSpeedLevel into SMStep.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ralletia.pages
{
    /// <summary>
    /// PageSingleMove.xaml 的交互逻辑
    /// </summary>
    public partial class PageSingleMove : Page
    {
        public PageSingleMove()
        {
            InitializeComponent();

            canSingleMove.SetBinding(Canvas.VisibilityProperty, new Binding("bSingleMoveEnable") { Source = MainWindow.ls, Mode = BindingMode.OneWay, Converter = new MainWindow.BoolToCanvasVisibility() });
            MainWindow.ls.SingleMoveChanged += On_SingleMoveChanged;

            rdbSMNear.SetBinding(RadioButton.IsCheckedProperty, new Binding("SMStep") { Source = MainWindow.ls, Mode = BindingMode.TwoWay, Converter = new MainWindow.EnumToBoolConverter(), ConverterParameter = MainWindow.MoveSpeedLevel.Near });
            rdbSMSpeed.SetBinding(RadioButton.IsCheckedProperty, new Binding("SMStep") { Source = MainWindow.ls, Mode = BindingMode.TwoWay, Converter = new MainWindow.EnumToBoolConverter(), ConverterParameter = MainWindow.MoveSpeedLevel.Speed });
        }

        private void On_SingleMoveChanged()
        {
            btnSingleMove.Visibility = (MainWindow.ls.bSingleMoveBusy) ? Visibility.Collapsed : Visibility.Visible;    // 运行中按钮隐藏
        }

        private void BtnSingleMove_Click(object sender, RoutedEventArgs e)
        {
            // SMAD is set to 0 before the SingleMove command is queued on DQ.
            MainWindow.ls.SMAD = 0;
            MainWindow.ls.DQ.Insert("<CMD=SingleMove>");
        }
    }
}
