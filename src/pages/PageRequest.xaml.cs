/*
 * Shows which side holds the control request and lets the user ask for it. Two canvases follow the
 * bRequestSt00 and bRequestSt01 flags through bindings. The RequestChanged event rewrites the two
 * captions and their colours, and each button queues a request command on ls.DQ unless its guard
 * returns first.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ralletia.pages
{
    /// <summary>
    /// PageRequest.xaml 的交互逻辑
    /// </summary>
    public partial class PageRequest : Page
    {
        public PageRequest()
        {
            InitializeComponent();

            canPCRequest.SetBinding(Canvas.VisibilityProperty, new Binding("bRequestSt00") { Source = MainWindow.ls, Mode = BindingMode.OneWay, Converter = new MainWindow.BoolToCanvasVisibility() });
            canMSRequest.SetBinding(Canvas.VisibilityProperty, new Binding("bRequestSt01") { Source = MainWindow.ls, Mode = BindingMode.OneWay, Converter = new MainWindow.BoolToCanvasVisibility() });
            MainWindow.ls.RequestChanged += On_RequestChanged;
        }

        private void On_RequestChanged()
        {
            // A set flag shows "Required from" in green, and a clear flag shows "Guraded by" in
            // yellow, followed by the holder's name.
            if (MainWindow.ls.bRequestSt00)
            {
                txtRequestPC.Text = "Required from " + MainWindow.ls.RequestPC;
                txtRequestPC.Foreground = GetSolidColorBrush("#00ff00");
            }
            else
            {
                txtRequestPC.Text = "Guraded by " + MainWindow.ls.RequestPC;
                txtRequestPC.Foreground = GetSolidColorBrush("#ffff00");
            }
            if (MainWindow.ls.bRequestSt01)
            {
                txtRequestMS.Text = "Required from " + MainWindow.ls.RequestMS;
                txtRequestMS.Foreground = GetSolidColorBrush("#00ff00");
            }
            else
            {
                txtRequestMS.Text = "Guraded by " + MainWindow.ls.RequestMS;
                txtRequestMS.Foreground = GetSolidColorBrush("#ffff00");
            }
        }

        private SolidColorBrush GetSolidColorBrush(string strColor)
        {
            // Parses the hex string and builds a new brush on every call.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(strColor));
        }

        private void BtnPCRequest_Click(object sender, RoutedEventArgs e)
        {
            // The command is queued when the flag is clear, or when it is set and RequestPC is
            // "MS".
            if (MainWindow.ls.bRequestSt00 && MainWindow.ls.RequestPC != "MS") return; // 释放控制权通知
            MainWindow.ls.DQ.Insert("<CMD=RU00>");
        }

        private void BtnRemoteRequest_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.ls.bRequestSt01 && MainWindow.ls.RequestMS != "HMI") return; // 释放控制权通知
            // The command is queued when the flag is clear, or when it is set and RequestMS is
            // "HMI".
            MainWindow.ls.DQ.Insert("<CMD=RU11>");
        }
    }
}
