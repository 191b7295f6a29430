/*
 * Backs an advanced settings page whose text boxes are bound to the shared MainWindow.ls object,
 * and whose buttons mostly request actions by setting flags on that same object. The constructor
 * binds each text box to an ls property that updates on LostFocus, and most of these bindings
 * carry a range rule, so a typed value reaches ls only after the box loses focus and the value
 * passes the rule. Most click handlers then set a matching Set or B flag to true; the page itself
 * never clears these flags or acts on them. A few handlers do more: the probe set-point and
 * clear-timer buttons first collect a code through a WriteVerify dialog, the stage-move buttons
 * act only while MainWindow.m_muSet is muIdle, and the password button replaces ls.StrPwdSu and
 * then calls SaveParam.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;

using log4net;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace ralletia.pages
{
    /// <summary>
    /// PageAdv.xaml 的交互逻辑
    /// </summary>
    public partial class PageAdv : Page
    {
        public PageAdv()
        {
            InitializeComponent();

            // Bindings declared in XAML inside spMain resolve against ls through this DataContext;
            // the bindings built below name ls as their Source explicitly instead.
            spMain.DataContext = MainWindow.ls;

            // 给文本框 增加 数据校验
            // 光照时间
            InputRangeRuleF IrLa = new InputRangeRuleF() { Min = 1, Max = 150 };
            // LostFocus means WPF runs the validation rule and writes PrfW only when the box loses
            // focus. If the rule rejects the text, ls keeps its old value and the box is marked
            // invalid.
            Binding bdLa = new Binding("PrfW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            bdLa.ValidationRules.Add(IrLa);
            txtPrfW.SetBinding(TextBox.TextProperty, bdLa);

            // 光照能量
            InputRangeRuleF IrLp = new InputRangeRuleF() { Min = 10, Max = 100 };
            Binding bdLp = new Binding("PwmW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            bdLp.ValidationRules.Add(IrLp);
            txtPwmW.SetBinding(TextBox.TextProperty, bdLp);

            // 光照间隔
            InputRangeRuleF IdiSet = new InputRangeRuleF() { Min = 0, Max = 50 };
            Binding bdIdiSet = new Binding("IdiW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            bdIdiSet.ValidationRules.Add(IdiSet);
            txtIdiW.SetBinding(TextBox.TextProperty, bdIdiSet);

            // 探针读数调整
            InputRangeRuleF InMin = new InputRangeRuleF() { Min = 1, Max = 50 };
            InputRangeRuleF InTldMax = new InputRangeRuleF() { Min = 10, Max = 50 };
            InputRangeRuleF InMax = new InputRangeRuleF() { Min = 10, Max = 65 };
            InputRangeRuleF InTla = new InputRangeRuleF() { Min = 15, Max = 50 };          

            // 探针1设定值
            Binding bdTk1Set = new Binding("Tk1SetW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            // Each probe set-point gets its own rule: probe 1 uses 35 to 60 and probe 2 uses 30 to
            // 60.
            InputRangeRuleF InTk1Set = new InputRangeRuleF() { Min = 35, Max = 60 };
            bdTk1Set.ValidationRules.Add(InTk1Set);
            txtTk1SetW.SetBinding(TextBox.TextProperty, bdTk1Set);

            // 探针2设定值
            Binding bdTk2Set = new Binding("Tk2SetW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            InputRangeRuleF InTk2Set = new InputRangeRuleF() { Min = 30, Max = 60 };
            bdTk2Set.ValidationRules.Add(InTk2Set);
            txtTk2SetW.SetBinding(TextBox.TextProperty, bdTk2Set);

            // TEV 限制 最小
            Binding bdTevMin = new Binding("TevMinW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            bdTevMin.ValidationRules.Add(InMin);
            txtTevMinW.SetBinding(TextBox.TextProperty, bdTevMin);

            // TLA 限制 最小
            Binding bdTlaMin = new Binding("TlaMinW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            bdTlaMin.ValidationRules.Add(InMin);
            txtTlaMinW.SetBinding(TextBox.TextProperty, bdTlaMin);

            // TEV 限制 最大
            Binding bdTevMax = new Binding("TevMaxW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            bdTevMax.ValidationRules.Add(InMax);
            txtTevMaxW.SetBinding(TextBox.TextProperty, bdTevMax);

            // TLA 限制 最大
            Binding bdTlaMax = new Binding("TlaMaxW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            bdTlaMax.ValidationRules.Add(InMax);
            txtTlaMaxW.SetBinding(TextBox.TextProperty, bdTlaMax);

            // TLA 设定值
            Binding bdTlaSet = new Binding("TlaSetW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            bdTlaSet.ValidationRules.Add(InTla);
            txtTlaSetW.SetBinding(TextBox.TextProperty, bdTlaSet);

            // TLD 设定值
            Binding bdTldSet = new Binding("TldSetW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            // TldSet reuses the InTla rule, so its bounds are 15 to 50, the same as TlaSet.
            bdTldSet.ValidationRules.Add(InTla);
            txtTldSetW.SetBinding(TextBox.TextProperty, bdTldSet);

            // TLD 限制 最小
            Binding bdTldMin = new Binding("TldMinW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            bdTldMin.ValidationRules.Add(InMin);
            txtTldMinW.SetBinding(TextBox.TextProperty, bdTldMin);

            // TLD 限制 最大
            Binding bdTldMax = new Binding("TldMaxW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            // TldMax is the only field that uses InTldMax (10 to 50). TevMax and TlaMax use InMax,
            // which allows up to 65.
            bdTldMax.ValidationRules.Add(InTldMax);
            txtTldMaxW.SetBinding(TextBox.TextProperty, bdTldMax);

            // 预热时间
            Binding bdTstartup = new Binding("TstartupW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            // No rule is attached to this binding or to the two that follow, so only WPF's own
            // text-to-type conversion filters what reaches TstartupW, IdiMaxW and IdiAutoW.
            txtTstartupSetW.SetBinding(TextBox.TextProperty, bdTstartup);

            // 进气盘限制 最大
            Binding bdIdiMax = new Binding("IdiMaxW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            txtIdiMaxW.SetBinding(TextBox.TextProperty, bdIdiMax);

            // 进气盘限制 差值
            Binding bdIdiAuto = new Binding("IdiAutoW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            txtIdiAutoW.SetBinding(TextBox.TextProperty, bdIdiAuto);

            // 标准光照强度
            Binding bdFpl = new Binding("FplW") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            // FplW and Pul use the InputRangeRuleU type, not the InputRangeRuleF type used above.
            InputRangeRuleU Fpl = new InputRangeRuleU() { Min = 0, Max = 100 };
            bdFpl.ValidationRules.Add(Fpl);
            txtFplW.SetBinding(TextBox.TextProperty, bdFpl);

            // 手动移动棋盘步数
            Binding bdPul = new Binding("Pul") { Source = MainWindow.ls, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            InputRangeRuleU pul = new InputRangeRuleU() { Min = 1, Max = 328 };
            bdPul.ValidationRules.Add(pul);
            txtPulW.SetBinding(TextBox.TextProperty, bdPul);

            // 电机状态 msg index
            Binding bdMsgIndx = new Binding("MotorStaIndx");
            // The index is limited to 0 to 12 here. BtnMotorStaW_Click later shifts this index
            // into the high byte of MotorStaW.
            InputRangeRuleU MsgIndx = new InputRangeRuleU() { Min = 0, Max = 12 };
            bdMsgIndx.ValidationRules.Add(MsgIndx);
            txtMotorStaIndx.SetBinding(TextBox.TextProperty, bdMsgIndx);
        }

        #region 设备控制
        
        /// <summary>
        /// These four device-control handlers call static MainWindow methods directly instead of
        /// setting a flag on ls.
        /// </summary>
        private void BtnStartup_Click(object sender, RoutedEventArgs e)
        {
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
        #endregion

        #region 参数设定响应函数

        // O3 Time 曝光时间
        private void BtnPrfW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetPrfW = true;
        }

        // O3 Power 曝光功率
        private void BtnPwmW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetPwmW = true;
        }

        // O3 Interval 灯照间隔
        private void BtnIdiW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetIdiW = true;
        }

        /// <summary>
        /// When IsCodeUpdated is false, a code is collected before the set-point request is raised.
        /// </summary>
        private void BtnTk1SetW_Click(object sender, RoutedEventArgs e)
        {

            if (false == MainWindow.ls.IsCodeUpdated)
            {
                WriteVerify wv = new WriteVerify();
                if (wv.ShowDialog() == true)
                {
                    // The copy length is the destination's length, so wv.VerifyCode must be at
                    // least as long as CtVerifyCode, or Array.Copy throws.
                    Array.Copy(wv.VerifyCode, 0, MainWindow.ls.CtVerifyCode, 0, MainWindow.ls.CtVerifyCode.Length);
                    MainWindow.ls.SetVerifyCode = true;
                }

            }
            // This line is reached whether the dialog was accepted, cancelled or never shown, so
            // the set-point flag is raised in every case. When the dialog is cancelled,
            // SetVerifyCode is not set.
            MainWindow.ls.SetTk1SetW = true;        
        }

        /// <summary>
        /// This handler follows the same verify-code sequence as BtnTk1SetW_Click, but raises
        /// SetTk2SetW.
        /// </summary>
        private void BtnTk2SetW_Click(object sender, RoutedEventArgs e)
        {
            if (false == MainWindow.ls.IsCodeUpdated)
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

        // 进气盘 误差值
        private void BtnIdiMaxW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetIdiMaxW = true;
        }

        // 进气盘 压降比
        private void BtnIdiAutoW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetIdiAutoW = true;
        }

        // TEV 上限设定值
        private void BtnTevMaxW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTevMaxW = true;
        }

        // TEV 下限设定值
        private void BtnTevMinW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTevMinW = true;
        }

        // TLA 设定值
        private void BtnTlaSetW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTlaSetW = true;
        }

        // TLA 上限设定值
        private void BtnTlaMaxW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTlaMaxW = true;
        }

        // TLA 下限设定值
        private void BtnTlaMinW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTlaMinW = true;
        }

        /// <summary>
        /// This raises the same SetTlaSetW flag as BtnTlaSetW_Click, so both buttons request the
        /// same action.
        /// </summary>
        private void BtnTlaW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTlaSetW = true;
        }

        // TLD 冷点温度设定值
        private void BtnTldSetW_Click(object sender, RoutedEventArgs e)
        {
            // This handler sets SetTldW, not a flag named SetTldSetW.
            MainWindow.ls.SetTldW = true;
        }

        // TLD 上限设定值
        private void BtnTldMaxW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTldMaxW = true;
        }

        // TLD 下限设定值
        private void BtnTldMinW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTldMinW = true;
        }

        // 预热时间
        private void BtnTstartupSetW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetTstartup = true;
        }
        #endregion



        #region 开关量

        /// <summary>
        /// The switch handlers below only raise a request flag. They read no control state here, so
        /// whatever the XAML binds to these switches must already have reached ls.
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
        #endregion

        #region 控制命令

        /// <summary>
        /// The command handlers in this region each set one ls flag and do nothing else.
        /// </summary>
        private void BtnRst_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetRst = true;
        }

        // O3 Power Set
        private void BtnFpsW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetFps = true;
        }

        // 光照强度 词典
        private void BtnFplW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetFpl = true;
        }


        private void BtnStartupModeW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetDeviceModeW = true;
        }

        // Run mode
        private void BtnRunModeW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetRunModeW = true;
        }

        private void BtnGateModeW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetGateMode = true;
        }

        // 模块选择
        private void BtnModuSelW_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ls.SetModuSel = true;
        }
        #endregion


        // 移动棋盘
        private void BtnMoveF_Click(object sender, RoutedEventArgs e)
        {
            // Stage motion is requested only when m_muSet is muIdle. Otherwise the click does
            // nothing, and no command is queued.
            if (MoveUpdate.muIdle == MainWindow.m_muSet)
            {
                MainWindow.ls.BMoveF = true;
            }
        }

        /// <summary>
        /// This handler uses the same muIdle gate as BtnMoveF_Click. If m_muSet is not muIdle, the
        /// click is dropped and is not queued.
        /// </summary>
        private void BtnMoveB_Click(object sender, RoutedEventArgs e)
        {
            if (MoveUpdate.muIdle == MainWindow.m_muSet)
            {
                MainWindow.ls.BMoveB = true;
            }
        }

        /// <summary>
        /// Zeroing is gated the same way, so it cannot be requested while m_muSet is not muIdle.
        /// </summary>
        private void BtnMotorZero_Click(object sender, RoutedEventArgs e)
        {
            if (MoveUpdate.muIdle == MainWindow.m_muSet)
            {
                MainWindow.ls.BMotorZero = true;
            }
        }

        // 校准棋盘水平位置
        private void BtnMicroMoveSetP_Click(object sender, RoutedEventArgs e)
        {
            // The micro-move requests follow the same gate. A forward and a backward micro-move
            // are separate flags on ls.
            if (MoveUpdate.muIdle == MainWindow.m_muSet)
            {
                MainWindow.ls.BMicroMoveF = true;
            }
        }

        private void BtnMicroMoveSetN_Click(object sender, RoutedEventArgs e)
        {
            if (MoveUpdate.muIdle == MainWindow.m_muSet)
            {
                MainWindow.ls.BMicroMoveB = true;
            }
        }

        // 电机自检
        private void BtnMotorStaW_Click(object sender, RoutedEventArgs e)
        {
            // The index goes into the high byte and the converted MotorStaValid value is added
            // below it. For example, an index of 5 with MotorStaValid converting to 1 gives
            // 5*256+1 = 1281 (0x0501). The ushort cast keeps only the low 16 bits.
            MainWindow.ls.MotorStaW = (ushort)((MainWindow.ls.MotorStaIndx << 8) + Convert.ToUInt16(MainWindow.ls.MotorStaValid));
            // MotorStaW is filled in before the request flag is raised, so the value is ready when
            // the flag is set.
            MainWindow.ls.SetMotorSta = true;
        }

        // 电源
        private void BtnSysStart_Click(object sender, RoutedEventArgs e)
        {
            // 射频电源
            MainWindow.ls.PwrW = 0x01;
            // SetPwr is a numeric field, not a bool: start writes 2 here and close writes 1, while
            // PwrW carries 1 or 0.
            MainWindow.ls.SetPwr = 0x02; // 设置电源开启
        }

        private void BtnSysClose_Click(object sender, RoutedEventArgs e)
        {
            // 射频电源
            MainWindow.ls.PwrW = 0x00;
            // PwrW is assigned before SetPwr in both power handlers.
            MainWindow.ls.SetPwr = 0x01;
        }

        #region 手动功能
        // 18 扩展        
        private void AppendPage_Click(object sender, CanExecuteRoutedEventArgs e)
        {
            // The height toggles between 600 and 660. Any other height, including the NaN a Page
            // has when no Height is set, goes to 600, so on a page with no height the first call
            // gives 600 and the second gives 660.
            if (this.Height == 600)
            {
                this.Height = 660;              
            }
            else
            {
                this.Height = 600;
                
            }
        }
        /// <summary>
        /// Returning true keeps the command enabled at all times.
        /// </summary>
        private void AppendPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void AppendPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Passing null is fine because AppendPage_Click never reads its event arguments.
            AppendPage_Click(this, null);
        }
        #endregion
        private void BtnChangePwd_Click(object sender, RoutedEventArgs e)
        {
            WinPwd wp = new WinPwd();
            // The dialog receives the current StrPwdSu as StrPwdOrg.
            wp.Title = "修改管理员密码";               
            wp.StrPwdOrg = MainWindow.ls.StrPwdSu;
            wp.ShowDialog();
            // ShowDialog blocks until the dialog closes, so Passed is read after the user has
            // finished.
            if (wp.Passed)
            {
                // StrPwdSu changes only when the dialog reports Passed, and SaveParam is called
                // right after. If Passed is false, the stored password is left unchanged.
                MainWindow.ls.StrPwdSu = wp.StrPwdNew;
                MainWindow.ls.SaveParam();
                               
            } 
        }

        private void BtnClearEncryptTimer1_Click(object sender, RoutedEventArgs e)
        {
            // A new code is taken only from the Initial state. While a previous request is in
            // WaitforWriteDone, clicks are ignored, so the stored code is not overwritten
            // mid-write.
            if (VerifyCodeState.Initial == MainWindow.ls.VerifyCodeStateClearTimer1)
            {
                WriteVerify wv = new WriteVerify();
                if (wv.ShowDialog() == true)
                {
                    // The copy length is taken from VerifyCodeClearTimer1, so the dialog's code
                    // must be at least that long. If the dialog is cancelled, the state stays
                    // Initial and the buffer is not touched.
                    Array.Copy(wv.VerifyCode, 0, MainWindow.ls.VerifyCodeClearTimer1, 0, MainWindow.ls.VerifyCodeClearTimer1.Length);
                    // Moving out of Initial blocks further dialogs until the state returns to Initial.
                    MainWindow.ls.VerifyCodeStateClearTimer1 = VerifyCodeState.WaitforWriteDone;
                }
            }
        }

        private void BtnClearEncryptTimer2_Click(object sender, RoutedEventArgs e)
        {
            // This uses the same Initial gate as timer 1, with its own state and code buffer so the
            // two requests stay independent.
            if (VerifyCodeState.Initial == MainWindow.ls.VerifyCodeStateClearTimer2)
            {
                WriteVerify wv = new WriteVerify();
                if (wv.ShowDialog() == true)
                {
                    // VerifyCodeClearTimer2 has the same length requirement as timer 1. The state
                    // moves to WaitforWriteDone only after the code has been copied in.
                    Array.Copy(wv.VerifyCode, 0, MainWindow.ls.VerifyCodeClearTimer2, 0, MainWindow.ls.VerifyCodeClearTimer2.Length);
                    MainWindow.ls.VerifyCodeStateClearTimer2 = VerifyCodeState.WaitforWriteDone;
                }
            }
        }
    }


}
