/*
 * Engineering page that binds its text boxes to the shared parameter object MainWindow.ls and
 * turns button clicks into requests on that object. Almost every handler only sets a Set… flag or
 * field on ls, and the page sends nothing itself, so whatever reads those flags decides when
 * values are written. Typed values reach ls only when a box loses focus, and only after that box's
 * range rule accepts the text. The Tk writes and the timer clears first ask for a verification
 * code through WriteVerify and copy it into a buffer on ls before raising their flag or state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ralletia.pages
{
    /// <summary>
    /// PageEng.xaml 的交互逻辑
    /// </summary>
    public partial class PageEng : Page
    {
        public PageEng()
        {
            InitializeComponent();

            // Gives the XAML bindings inside spMain their data context; the bindings built in code
            // below set Source explicitly instead.
            spMain.DataContext = MainWindow.ls;

            // Each validated field gets its own range rule instance. WPF runs it on the raw text
            // before conversion, so a failing entry such as 200 in txtPrfW (bounds 1 to 150)
            // leaves PrfW on ls unchanged and marks the box invalid.
            InputRangeRuleF irPrfW = new InputRangeRuleF
            {
                Min = 1,
                Max = 150
            };
            // LostFocus pushes the value to ls only when focus leaves the box, not on each
            // keystroke.
            Binding bdPrfW = new Binding("PrfW")
            {
                Source = MainWindow.ls,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
            };
            bdPrfW.ValidationRules.Add(irPrfW);
            txtPrfW.SetBinding(TextBox.TextProperty, bdPrfW);

            Binding bdPwmW = new Binding("PwmW")
            {
                Source = MainWindow.ls,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            };
            InputRangeRuleF irPwmW = new InputRangeRuleF
            {
                Min = 10,
                Max = 100
            };
            bdPwmW.ValidationRules.Add(irPwmW);
            txtPwmW.SetBinding(TextBox.TextProperty, bdPwmW);

            Binding bdIdiW = new Binding("IdiW")
            {
                Source = MainWindow.ls,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            };
            InputRangeRuleF irIdiW = new InputRangeRuleF
            {
                Min = 0,
                Max = 50
            };
            bdIdiW.ValidationRules.Add(irIdiW);
            txtIdiW.SetBinding(TextBox.TextProperty, bdIdiW);

            // IdiAutoW has no range rule, so any text that converts to the property's type is
            // accepted.
            Binding bdIdiAutoW = new Binding("IdiAutoW")
            {
                Source = MainWindow.ls,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            };
            txtIdiAutoW.SetBinding(TextBox.TextProperty, bdIdiAutoW);

            // FplW and MotorStaIndx use the other rule type, InputRangeRuleU, with bounds 0 to 100
            // and 0 to 12.
            InputRangeRuleU irFplW = new InputRangeRuleU
            {
                Min = 0,
                Max = 100
            };
            Binding bdFplW = new Binding("FplW")
            {
                Source = MainWindow.ls,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            };
            bdFplW.ValidationRules.Add(irFplW);
            txtFplW.SetBinding(TextBox.TextProperty, bdFplW);

            InputRangeRuleU irMotorStaIndx = new InputRangeRuleU
            {
                Min = 0,
                Max = 12
            };
            // This binding has no Source, so MotorStaIndx is resolved against the TextBox's
            // inherited DataContext and reaches ls only if txtMotorStaIndx sits under spMain. It
            // still updates on lost focus, which is the default for TextBox.Text.
            Binding bdMotorStaIndx = new Binding("MotorStaIndx");
            bdMotorStaIndx.ValidationRules.Add(irMotorStaIndx);
            txtMotorStaIndx.SetBinding(TextBox.TextProperty, bdMotorStaIndx);
        }


        #region 按钮事件
        private void BtnPrfW_Click(object sender, RoutedEventArgs e)
        {
            // Only raises the request flag; the PrfW value itself was already committed to ls
            // through the binding.
            MainWindow.ls.SetPrfW = true;
        }
        private void BtnPwmW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetPwmW = true;
        }

        private void BtnIdiW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetIdiW = true;
        }

        private void BtnTk1SetW_Click(object sender, RoutedEventArgs e)
        {
            // A verification code is asked for only while ls reports the code as not yet updated.
            // If the dialog is cancelled, or the code is already updated, the Tk1 write flag is
            // still raised below.
            if (!MainWindow.ls.IsCodeUpdated)
            {
                WriteVerify wv = new WriteVerify();
                if (wv.ShowDialog() == true)
                {
                    // Copies exactly CtVerifyCode.Length elements, so the dialog's VerifyCode must
                    // be at least that long or Array.Copy throws ArgumentException.
                    Array.Copy(wv.VerifyCode, 0, MainWindow.ls.CtVerifyCode, 0, MainWindow.ls.CtVerifyCode.Length);
                    MainWindow.ls.SetVerifyCode = true;
                }
            }

            MainWindow.ls.SetTk1SetW = true;
        }
         
        /// <summary>
        /// Same sequence as BtnTk1SetW_Click, sharing the CtVerifyCode buffer and the SetVerifyCode
        /// flag, and ending with the Tk2 write flag.
        /// </summary>
        private void BtnTk2SetW_Click(object sender, RoutedEventArgs e)
        {
            if (!MainWindow.ls.IsCodeUpdated)
            {
                WriteVerify wv = new WriteVerify();
                if (wv.ShowDialog() == true)
                {
                    Array.Copy(wv.VerifyCode, 0, MainWindow.ls.CtVerifyCode, 0, MainWindow.ls.CtVerifyCode.Length);
                    MainWindow.ls.SetVerifyCode = true;
                }
            }

            MainWindow.ls.SetTk2SetW = true;
        }

        private void BtnIdiMaxW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetIdiMaxW = true;
        }

        private void BtnIdiAutoW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetIdiAutoW = true;
        }

        private void BtnTevMaxW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTevMaxW = true;
        }
        private void BtnTevMinW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTevMinW = true;
        }
        private void BtnTlaSetW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTlaSetW = true;
        }
        private void BtnTlaMaxW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTlaMaxW = true;
        }
        private void BtnTlaMinW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTlaMinW = true;
        }

        /// <summary>
        /// Raises the same SetTlaSetW flag as BtnTlaSetW_Click.
        /// </summary>
        private void BtnTlaW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTlaSetW = true;
        }

        private void BtnTldSetW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTldW = true;
        }
        private void BtnTldMaxW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTldMaxW = true;
        }
        private void BtnTldMinW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTldMinW = true;
        }

        private void BtnTstartupSetW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTstartup = true;
        }

        /// <summary>
        /// Each handler from here to the end of the region sets one flag on ls and does nothing
        /// else.
        /// </summary>
        private void Dio_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetDio = true;
        }
        private void QsExt_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetQsExt = true;
        }
        private void Qs_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetQs = true;
        }
        private void Sht_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetSht = true;
        }
        private void Mode_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetMode = true;
        }
        private void BtnRst_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetRst = true;  // 出错复位
        }
        #endregion

        private void BtnFpsW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetFps = true;
        }

        private void BtnFplW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetFpl = true;
        }

        private void BtnStartupModeW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetDeviceModeW = true;
        }

        private void BtnRunModeW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetRunModeW = true;
        }

        private void BtnGateModeW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetGateMode = true;
        }

        private void BtnModuSelW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetModuSel = true;
        }

        private void BtnStartup_Click(object sender, RoutedEventArgs e)
        {
            // Startup, Shutdown, Stop and SelfTest are static methods on MainWindow, called
            // directly rather than requested through a flag on ls.
            MainWindow.Startup();
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Shutdown();
        }
        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Stop();
        }

        private void BtnSelfTest_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.SelfTest();
        }

        /// <summary>
        /// The motor commands below are ignored without any message unless m_muSet is muIdle.
        /// </summary>
        private void BtnMoveF_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_muSet == MoveUpdate.muIdle)
                MainWindow.ls.BMoveF = true;
        }

        private void BtnMoveB_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_muSet == MoveUpdate.muIdle)
                MainWindow.ls.BMoveB = true;
        }

        private void BtnMotorZero_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_muSet == MoveUpdate.muIdle)
                MainWindow.ls.BMotorZero = true;
        }

        private void BtnMicroMoveSetP_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_muSet == MoveUpdate.muIdle)
                MainWindow.ls.BMicroMoveF = true;
        }

        private void BtnMicroMoveSetN_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.m_muSet == MoveUpdate.muIdle)
                MainWindow.ls.BMicroMoveB = true;
        }

        private void BtnMotorStaW_Click(object sender, RoutedEventArgs e)
        {
            // Packs the index into the high byte and the converted MotorStaValid into the low
            // byte. For example, index 3 with a flag converting to 1 gives 3*256+1 = 769 (0x0301).
            // The 0 to 12 range from the text rule keeps the product well inside a ushort.
            MainWindow.ls.MotorStaW = (ushort)(MainWindow.ls.MotorStaIndx * 256 + Convert.ToUInt16(MainWindow.ls.MotorStaValid));
            MainWindow.ls.SetMotorSta = true;
        }

        private void BtnSysStart_Click(object sender, RoutedEventArgs e)
        {
            // Start writes PwrW 1 with SetPwr 2 and close writes PwrW 0 with SetPwr 1. SetPwr
            // takes a number here, not a bool, and PageUser's power button uses the same pairs.
            MainWindow.ls.PwrW = 1;
            MainWindow.ls.SetPwr = 2;
        }

        private void BtnSysClose_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.PwrW = 0;
            MainWindow.ls.SetPwr = 1;
        }

        private void AppendPage_Click(object sender, CanExecuteRoutedEventArgs e)
        {
            // Toggles between 600 and 660. Any other height, such as 640, goes to 600. The event
            // args are never read, which is why the command handler can pass null.
            if (Height == 600.0)
            {
                Height = 660.0;
            }
            else
            {
                Height = 600.0;
            }
        }

        private void AppendPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is always enabled, so AppendPage_Executed runs whenever the command is
            // raised.
            e.CanExecute = true;
        }

        private void AppendPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AppendPage_Click(this, null);
        }

        private void BtnChangePwd_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the current password in StrPwdOrg. Only when it reports Passed
            // are StrPwdNew stored and the parameters saved, so closing it in any other way
            // changes nothing.
            WinPwd wp = new WinPwd
            {
                Title = "修改管理员密码",
                StrPwdOrg = MainWindow.ls.StrPwdSu
            };

            wp.ShowDialog();
            if (wp.Passed)
            {
                MainWindow.ls.StrPwdSu = wp.StrPwdNew;
                MainWindow.ls.SaveParam();
            }
        }

        /// <summary>
        /// A new code is asked for only while the state is Initial. Once it is WaitforWriteDone,
        /// further clicks do nothing. The state changes only if the dialog returns true.
        /// </summary>
        private void BtnClearEncryptTimer1_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.ls.VerifyCodeStateClearTimer1 == VerifyCodeState.Initial)
            {
                WriteVerify wv = new WriteVerify();
                if (wv.ShowDialog() == true)
                {
                    // The buffer receives VerifyCodeClearTimer1.Length elements from the dialog,
                    // and only after that is the state moved on.
                    Array.Copy(wv.VerifyCode, 0, MainWindow.ls.VerifyCodeClearTimer1, 0, MainWindow.ls.VerifyCodeClearTimer1.Length);
                    MainWindow.ls.VerifyCodeStateClearTimer1 = VerifyCodeState.WaitforWriteDone;
                }
            }
        }

        private void BtnClearEncryptTimer2_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the timer 1 handler with its own state and code buffer, so the two clears
            // proceed independently of each other.
            if (MainWindow.ls.VerifyCodeStateClearTimer2 == VerifyCodeState.Initial)
            {
                WriteVerify wv = new WriteVerify();
                if (wv.ShowDialog() == true)
                {
                    Array.Copy(wv.VerifyCode, 0, MainWindow.ls.VerifyCodeClearTimer2, 0, MainWindow.ls.VerifyCodeClearTimer2.Length);
                    MainWindow.ls.VerifyCodeStateClearTimer2 = VerifyCodeState.WaitforWriteDone;
                }
            }
        }
    }
}
