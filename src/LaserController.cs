/*
 * Keeps the state of one laser device in change-notifying properties and trades it with the device
 * over a line-based TCP text protocol of <Name=Value> pairs. Each cycle, Exchange first has
 * QueueFlags turn the public Set* request flags into lines in DQ. It then sends those lines plus a
 * read command and returns the single reply line. Receive writes each pair of that reply into the
 * property of the same name by reflection, and logs changes of alarm flags in AlmMsgLst. SaveParam
 * and OpenParam keep the Param* values and the two passwords, stored as hashes, in config.xml in
 * the working directory.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ralletia
{
    /// <summary>
    /// Every property that goes through SetProperty raises PropertyChanged, so bindings see both
    /// values read from the device and values the user edits.
    /// </summary>
    public class LaserController : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by SetProperty with the property name. StrPwdSu, StrPwdEng and BlinkQsExt bypass
        /// SetProperty and never raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores value and notifies only when Object.Equals says it differs from storage. Boxed
        /// values and strings are compared by content. Returns whether a change happened, so
        /// setters such as bRequestSt00 can raise further events only on real changes. Setting Qs
        /// from false to true raises PropertyChanged("Qs") and returns true; setting it to true
        /// again does neither.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] String propertyName = null)
        {
            if (Object.Equals(storage, value))
                return false;

            // The field is written before the event, so handlers that read the property already
            // see the new value.
            storage = value;
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            return true;
        }

        /// <summary>
        /// Alarm log filled by Receive. It gets one entry per rising edge of an alarm flag, and
        /// that entry is closed in place on the flag's falling edge.
        /// </summary>
        public AsyncObservableCollection<AlarmMessage> AlmMsgLst
        {
            get { return _almMsgLst; }
            set { this.SetProperty(ref this._almMsgLst, value, "AlmMsgLst"); }
        }
        /// <summary>
        /// The field is public as well as the property. Replacing the list through AlmMsgLst
        /// notifies bindings, but writing this field directly does not.
        /// </summary>
        public AsyncObservableCollection<AlarmMessage> _almMsgLst = new AsyncObservableCollection<AlarmMessage>();


        /// <summary>
        /// Plain auto-property, so changes raise no PropertyChanged.
        /// </summary>
        public bool BlinkQsExt { get; set; }
        private UsrLvl _userLevel;
        public DateTime DtStartup
        {
            get { return _dtStartup; }
            set { this.SetProperty(ref this._dtStartup, value, "DtStartup"); }
        }


        private ushort _uCommStatus;
        private Int32 _nCommDelay = 300;
        public Int32 CommBlink;
        public bool CommOk;
        public DateTime _dtStartup;
        private bool _bDio;
        private bool _bQs;
        private bool _bQsExt;
        private bool _bSht;
        private bool _bRst;
        private ushort _uFps;
        private ushort _uFpsW;
        private ushort _uFpl;
        private ushort _uFplW;
        private float _fPrf;
        /// <summary>
        /// Value sent as &lt;Prf=...&gt; if SetPrfW is raised before anything else is assigned to
        /// PrfW.
        /// </summary>
        private float _fPrfW = 1;
        private Int64 _lPwm;
        /// <summary>
        /// Value sent as &lt;Pwm=...&gt; if SetPwmW is raised before anything else is assigned to
        /// PwmW.
        /// </summary>
        private Int64 _lPwmW = 10;
        private float _fIdi;
        private float _fIdiMax;
        private float _fIdiAuto;
        private float _fIdiW;
        private float _fIdiMaxW;
        private float _fIdiAutoW;
        private float _fTstartup;
        private float _fTstartupW;
        private float _fTev;
        private float _fTevMin;
        private float _fTevMinW;
        private float _fTevMax;
        private float _fTevMaxW;
        private float _fTla;
        private float _fTlaSet;
        private float _fTlaSetW;
        private float _fTlaMin;
        private float _fTlaMinW;
        private float _fTlaMax;
        private float _fTlaMaxW;
        private float _fTld;
        private float _fTldSet;
        private float _fTldSetW;
        private float _fTldMin;
        private float _fTldMinW;
        private float _fTldMax;
        private float _fTldMaxW;
        private float _fTk1;
        private float _fTk2;
        private float _fTk1Set;
        private float _fTk1SetW;
        private float _fTk2Set;
        private float _fTk2SetW;


        private ushort _uGateMode;
        private ushort _uGateModeW;
        private ushort _uModuSel;
        private ushort _uModuSelW;
        private bool _bMode;
        public bool NeedDeviceInfo = true;
        /// <summary>
        /// Shown until a reply carries a FirmwareVersion pair; Receive then overwrites it like any
        /// other writable property. The same holds for the three strings below.
        /// </summary>
        private string _strFirmwareVersion = "H_UV-1.0";
        private string _strSoftwareVersion = "S_UV-1.0";
        private string _strProductType = "PULSE-355-30K/3W";
        private string _strSerialNum = "PRIVITIA113240";
        private float _fMotorRead;
        private ushort _uPul;
        private ushort _uMotorStaIndx;
        private bool _bMotorStaValid;
        private ushort _uMotorSta;
        private ushort _uMotorStaW;
        private ushort _uMotorTime;
        private ushort _uMotorTimeW;
        private float _fServiceTime;
        private ushort _uPwr;
        private ushort _uPwrW;
        /// <summary>
        /// Starting SysSte before the first reply. Receive replaces it when a reply carries a
        /// SysSte pair.
        /// </summary>
        private ushort _uSysSte = 4;
        private ushort _uDeviceMode;
        private ushort _uDeviceModeW;
        private ushort _uRunMode;
        private ushort _uRunModeW;

        #region ALARMS
        /// <summary>
        /// Several private bool flags back the properties named in AlarmNames: _bXl1TempL through
        /// _bMotorSta12, plus _bTimer1Err and _bTimer2Err. Receive logs their edges and counts them
        /// in AlmCount.
        /// </summary>
        private bool _bXl1TempL;
        private bool _bXl1TempH;
        private bool _bXl2TempL;
        private bool _bXl2TempH;
        private bool _bLhTempL;
        private bool _bLhTempH;
        private bool _bEnmlTempL;
        private bool _bEnmlTempH;
        private bool _bLdTempL;
        private bool _bLdTempH;
        private bool _bInterLockOpenErr;
        private bool _bAlmTimer1;
        private bool _bAlmTimer2;
        /// <summary>
        /// Receive recomputes this after every reply as the number of AlarmNames properties that
        /// are true.
        /// </summary>
        private int _nAlmCount;
        private bool _bMotorSta0;
        private bool _bMotorSta1;
        private bool _bMotorSta2;
        private bool _bMotorSta3;
        private bool _bMotorSta4;
        private bool _bMotorSta5;
        private bool _bMotorSta6;
        private bool _bMotorSta7;
        private bool _bMotorSta8;
        private bool _bMotorSta9;
        private bool _bMotorSta10;
        private bool _bMotorSta11;
        private bool _bMotorSta12;
        private string _strErrMsg;


        private bool _bTimer1Err;
        /// <summary>
        /// Set to true by QueueFlags when the verify code is queued. It records the queuing, not
        /// any answer from the device.
        /// </summary>
        public bool IsCodeUpdated = false;
        /// <summary>
        /// Request flag: QueueFlags sends CtVerifyCode once and then clears this.
        /// </summary>
        public bool SetVerifyCode = false;
        /// <summary>
        /// When this is WaitforWriteDone, the next QueueFlags sends VerifyCodeClearTimer1 and puts
        /// the state back to Initial.
        /// </summary>
        public VerifyCodeState VerifyCodeStateClearTimer1 = VerifyCodeState.Initial;
        public int ClearTimer1 = 0;
        public VerifyCodeState VerifyCodeStateClearTimer2 = VerifyCodeState.Initial;
        public int ClearTimer2 = 0;

        /// <summary>
        /// Four words sent comma-joined; for example {1,2,3,4} goes out as
        /// &lt;CtVerifyCode=1,2,3,4&gt;.
        /// </summary>
        public ushort[] CtVerifyCode = new ushort[4];
        public ushort[] VerifyCodeClearTimer1 = new ushort[4];
        public ushort[] VerifyCodeClearTimer2 = new ushort[4];

        private bool _bTimer2Err;
        public bool test;

        /// <summary>
        /// Write requests: the UI sets a flag, and QueueFlags turns each one into one line in DQ
        /// and clears it. These are fields, not properties, because Queue takes them by ref. Value
        /// flags send the matching XW value. SetDio, SetQs, SetQsExt, SetSht, SetMode, SetFps,
        /// SetGateMode and SetModuSel send the opposite of the last read state.
        /// </summary>
        public bool SetDio, SetQs, SetQsExt, SetSht, SetRst, SetFps, SetFpl, SetPrfW,
            SetPwmW, SetIdiW, SetTk1SetW, SetTk2SetW, SetIdiMaxW, SetIdiAutoW, SetTevMaxW,
            SetTevMinW, SetTlaSetW, SetTlaMaxW, SetTlaMinW, SetTldW, SetTldMaxW, SetTldMinW,
            SetTstartup, SetGateMode, SetModuSel, SetMode;

        /// <summary>
        /// Motor commands, each queued once per raised flag. BMicroMoveF and BMicroMoveB carry the
        /// current Pul, and SetMotorSta sends MotorStaW.
        /// </summary>
        public bool BMoveF, BMoveB, BMotorZero, BMicroMoveF, BMicroMoveB, SetMotorTime, SetMotorSta;
        /// <summary>
        /// An int rather than a bool, so it cannot go through Queue. Any nonzero value sends PwrW
        /// once and resets this to 0.
        /// </summary>
        public int SetPwr;

        /// <summary>
        /// Each flips DeviceMode or RunMode: a read value of 0 sends 1, and any other value sends
        /// 0.
        /// </summary>
        public bool SetDeviceModeW, SetRunModeW;


        /// <summary>
        /// Listed in AlarmNames, so Receive logs and counts its changes like the temperature
        /// alarms.
        /// </summary>
        public bool Timer1Err {
            get { return _bTimer1Err; }
            set
            {
                this.SetProperty(ref this._bTimer1Err, value, "Timer1Err");
            } }
        public bool Timer2Err {
            get { return _bTimer2Err; }
            set { this.SetProperty(ref this._bTimer2Err, value, "Timer2Err"); }
        }

        private int _nStartupStep;
        #endregion ALARMS

        /// <summary>
        /// SetProperty gets the name UserLevel here from CallerMemberName.
        /// </summary>
        public UsrLvl UserLevel
        {
            get { return _userLevel; }
            set { this.SetProperty(ref this._userLevel, value); }
        }
        /// <summary>
        /// Shares _strPwdSu with PwdSu but assigns the field directly. Bindings to PwdSu therefore
        /// get no notice of changes made here.
        /// </summary>
        public string StrPwdSu
        {
            get { return _strPwdSu; }
            set { _strPwdSu = value; }
        }
        /// <summary>
        /// Same backing field as PwdEng, also without notification.
        /// </summary>
        public string StrPwdEng
        {
            get { return _strPwdEng; }
            set { _strPwdEng = value; }
        }
        public string ErrorMsg
        {
            get { return _strErrMsg; }
            set { this.SetProperty(ref this._strErrMsg, value, "ErrorMsg"); }
        }
        public string FirmwareVersion
        {
            get { return _strFirmwareVersion; }
            set { this.SetProperty(ref this._strFirmwareVersion, value, "FirmwareVersion"); }
        }
        public string SoftwareVersion
        {
            get { return _strSoftwareVersion; }
            set { this.SetProperty(ref this._strSoftwareVersion, value, "SoftwareVersion"); }
        }
        public string ProductType
        {
            get { return _strProductType; }
            set { this.SetProperty(ref this._strProductType, value, "ProductType"); }
        }
        public string SerialNum
        {
            get { return _strSerialNum; }
            set { this.SetProperty(ref this._strSerialNum, value, "SerialNum"); }
        }
        public ushort CommStatus
        {
            get { return _uCommStatus; }
            set { this.SetProperty(ref this._uCommStatus, value, "CommStatus"); }
        }
        public Int32 CommDelay
        {
            get { return _nCommDelay; }
            set { this.SetProperty(ref this._nCommDelay, value, "CommDelay"); }
        }
        public bool Dio
        {
            get { return _bDio; }
            set { this.SetProperty(ref this._bDio, value, "Dio"); }
        }
        public bool Qs
        {
            get { return _bQs; }
            set { this.SetProperty(ref this._bQs, value, "Qs"); }
        }
        public bool QsExt
        {
            get { return _bQsExt; }
            set { this.SetProperty(ref this._bQsExt, value, "QsExt"); }
        }
        public bool Sht
        {
            get { return _bSht; }
            set { this.SetProperty(ref this._bSht, value, "Sht"); }
        }
        public bool Rst
        {
            get { return _bRst; }
            set { this.SetProperty(ref this._bRst, value, "Rst"); }
        }
        /// <summary>
        /// Read-back state. SetFps sends 1 when this is 0 and 0 otherwise.
        /// </summary>
        public ushort Fps
        {
            get { return _uFps; }
            set { this.SetProperty(ref this._uFps, value, "Fps"); }
        }
        public ushort FpsW
        {
            get { return _uFpsW; }
            set { this.SetProperty(ref this._uFpsW, value, "FpsW"); }
        }
        public ushort Fpl
        {
            get { return _uFpl; }
            set { this.SetProperty(ref this._uFpl, value, "Fpl"); }
        }
        /// <summary>
        /// Sent as &lt;Fpl=...&gt; when SetFpl is raised; Fpl itself then follows from the next
        /// reply.
        /// </summary>
        public ushort FplW
        {
            get { return _uFplW; }
            set { this.SetProperty(ref this._uFplW, value, "FplW"); }
        }
        public float Prf
        {
            get { return _fPrf; }
            set { this.SetProperty(ref this._fPrf, value, "Prf"); }
        }
        /// <summary>
        /// Goes out under the read-back name. SetPrfW with PrfW 20 sends &lt;Prf=20&gt;, and the
        /// Prf pair in the reply then updates Prf.
        /// </summary>
        public float PrfW
        {
            get { return _fPrfW; }
            set { this.SetProperty(ref this._fPrfW, value, "PrfW"); }
        }
        public Int64 Pwm
        {
            get { return _lPwm; }
            set { this.SetProperty(ref this._lPwm, value, "Pwm"); }
        }
        public Int64 PwmW
        {
            get { return _lPwmW; }
            set { this.SetProperty(ref this._lPwmW, value, "PwmW"); }
        }
        public float Idi
        {
            get { return _fIdi; }
            set { this.SetProperty(ref this._fIdi, value, "Idi"); }
        }
        public float IdiMax
        {
            get { return _fIdiMax; }
            set { this.SetProperty(ref this._fIdiMax, value, "IdiMax"); }
        }
        public float IdiAuto
        {
            get { return _fIdiAuto; }
            set { this.SetProperty(ref this._fIdiAuto, value, "IdiAuto"); }
        }
        public float IdiMaxW
        {
            get { return _fIdiMaxW; }
            set { this.SetProperty(ref this._fIdiMaxW, value, "IdiMaxW"); }
        }
        public float IdiAutoW
        {
            get { return _fIdiAutoW; }
            set { this.SetProperty(ref this._fIdiAutoW, value, "IdiAutoW"); }
        }
        public float IdiW
        {
            get { return _fIdiW; }
            set { this.SetProperty(ref this._fIdiW, value, "IdiW"); }
        }
        public float Tstartup
        {
            get { return _fTstartup; }
            set { this.SetProperty(ref this._fTstartup, value, "Tstartup"); }
        }
        /// <summary>
        /// Sent under the name Tstartup when SetTstartup is raised.
        /// </summary>
        public float TstartupW
        {
            get { return _fTstartupW; }
            set { this.SetProperty(ref this._fTstartupW, value, "TstartupW"); }
        }
        public float Tev
        {
            get { return _fTev; }
            set { this.SetProperty(ref this._fTev, value, "Tev"); }
        }
        public float TevMin
        {
            get { return _fTevMin; }
            set { this.SetProperty(ref this._fTevMin, value, "TevMin"); }
        }
        public float TevMinW
        {
            get { return _fTevMinW; }
            set { this.SetProperty(ref this._fTevMinW, value, "TevMinW"); }
        }
        public float TevMax
        {
            get { return _fTevMax; }
            set { this.SetProperty(ref this._fTevMax, value, "TevMax"); }
        }
        public float TevMaxW
        {
            get { return _fTevMaxW; }
            set { this.SetProperty(ref this._fTevMaxW, value, "TevMaxW"); }
        }
        public float Tla
        {
            get { return _fTla; }
            set { this.SetProperty(ref this._fTla, value, "Tla"); }
        }
        public float TlaSet
        {
            get { return _fTlaSet; }
            set { this.SetProperty(ref this._fTlaSet, value, "TlaSet"); }
        }
        public float TlaSetW
        {
            get { return _fTlaSetW; }
            set { this.SetProperty(ref this._fTlaSetW, value, "TlaSetW"); }
        }
        public float TlaMin
        {
            get { return _fTlaMin; }
            set { this.SetProperty(ref this._fTlaMin, value, "TlaMin"); }
        }
        public float TlaMinW
        {
            get { return _fTlaMinW; }
            set { this.SetProperty(ref this._fTlaMinW, value, "TlaMinW"); }
        }
        public float TlaMax
        {
            get { return _fTlaMax; }
            set { this.SetProperty(ref this._fTlaMax, value, "TlaMax"); }
        }
        public float TlaMaxW
        {
            get { return _fTlaMaxW; }
            set { this.SetProperty(ref this._fTlaMaxW, value, "TlaMaxW"); }
        }
        public float Tld
        {
            get { return _fTld; }
            set { this.SetProperty(ref this._fTld, value, "Tld"); }
        }
        public float TldSet
        {
            get { return _fTldSet; }
            set { this.SetProperty(ref this._fTldSet, value, "TldSet"); }
        }
        /// <summary>
        /// Sent as TldSet. Its flag is named SetTldW, without the Set part.
        /// </summary>
        public float TldSetW
        {
            get { return _fTldSetW; }
            set { this.SetProperty(ref this._fTldSetW, value, "TldSetW"); }
        }
        public float TldMin
        {
            get { return _fTldMin; }
            set { this.SetProperty(ref this._fTldMin, value, "TldMin"); }
        }
        public float TldMinW
        {
            get { return _fTldMinW; }
            set { this.SetProperty(ref this._fTldMinW, value, "TldMinW"); }
        }
        public float TldMax
        {
            get { return _fTldMax; }
            set { this.SetProperty(ref this._fTldMax, value, "TldMax"); }
        }
        public float TldMaxW
        {
            get { return _fTldMaxW; }
            set { this.SetProperty(ref this._fTldMaxW, value, "TldMaxW"); }
        }
        public float ServiceTime
        {
            get { return _fServiceTime; }
            set { this.SetProperty(ref this._fServiceTime, value, "ServiceTime"); }
        }
        public float Tk1
        {
            get { return _fTk1; }
            set { this.SetProperty(ref this._fTk1, value, "Tk1"); }
        }
        public float Tk2
        {
            get { return _fTk2; }
            set { this.SetProperty(ref this._fTk2, value, "Tk2"); }
        }
        public float Tk1Set
        {
            get { return _fTk1Set; }
            set { this.SetProperty(ref this._fTk1Set, value, "Tk1Set"); }
        }
        public float Tk1SetW
        {
            get { return _fTk1SetW; }
            set { this.SetProperty(ref this._fTk1SetW, value, "Tk1SetW"); }
        }
        public float Tk2Set
        {
            get { return _fTk2Set; }
            set { this.SetProperty(ref this._fTk2Set, value, "Tk2Set"); }
        }
        public float Tk2SetW
        {
            get { return _fTk2SetW; }
            set { this.SetProperty(ref this._fTk2SetW, value, "Tk2SetW"); }
        }
        
        public float MotorRead
        {
            get { return _fMotorRead; }
            set { this.SetProperty(ref this._fMotorRead, value, "MotorRead"); }
        }
        /// <summary>
        /// Appended to micro-move commands as &lt;Pul=...&gt;, using the value at the moment
        /// QueueFlags runs.
        /// </summary>
        public ushort Pul
        {
            get { return _uPul; }
            set { this.SetProperty(ref this._uPul, value, "Pul"); }
        }
        /// <summary>
        /// SetGateMode writes the opposite of this: 0 becomes 1, and any nonzero value becomes 0.
        /// </summary>
        public ushort GateMode
        {
            get { return _uGateMode; }
            set { this.SetProperty(ref this._uGateMode, value, "GateMode"); }
        }
        public ushort GateModeW
        {
            get { return _uGateModeW; }
            set { this.SetProperty(ref this._uGateModeW, value, "GateModeW"); }
        }
        public ushort ModuSel
        {
            get { return _uModuSel; }
            set {  this.SetProperty(ref this._uModuSel, value, "ModuSel"); }
        }
        public ushort ModuSelW
        {
            get {  return _uModuSelW; }
            set {  this.SetProperty(ref this._uModuSelW, value, "ModuSelW"); }
        }
        /// <summary>
        /// SetMode sends !Mode, so the request asks for the state the device did not last report.
        /// </summary>
        public bool Mode
        {
            get {  return _bMode; }
            set {  this.SetProperty(ref this._bMode, value, "Mode"); }
        }
        public ushort MotorTime
        {
            get { return _uMotorTime; }
            set { this.SetProperty(ref this._uMotorTime, value, "MotorTime"); }
        }
        public ushort MotorTimeW
        {
            get { return _uMotorTimeW; }
            set { this.SetProperty(ref this._uMotorTimeW, value, "MotorTimeW"); }
        }
        public ushort MotorStaIndx
        {
            get { return _uMotorStaIndx; }
            set { this.SetProperty(ref this._uMotorStaIndx, value, "MotorStaIndx"); }
        }
        public bool MotorStaValid
        {
            get { return _bMotorStaValid; }
            set { this.SetProperty(ref this._bMotorStaValid, value, "MotorStaValid"); }
        }
        public ushort MotorSta
        {
            get { return _uMotorSta; }
            set { this.SetProperty(ref this._uMotorSta, value, "MotorSta"); }
        }
        /// <summary>
        /// Sent as &lt;MotorSta=...&gt; when SetMotorSta is raised.
        /// </summary>
        public ushort MotorStaW
        {
            get { return _uMotorStaW; }
            set { this.SetProperty(ref this._uMotorStaW, value, "MotorStaW"); }
        }
        public ushort DeviceMode
        {
            get { return _uDeviceMode; }
            set { this.SetProperty(ref this._uDeviceMode, value, "DeviceMode"); }
        }
        public ushort DeviceModeW
        {
            get { return _uDeviceModeW; }
            set { this.SetProperty(ref this._uDeviceModeW, value, "DeviceModeW"); }
        }
        public ushort RunMode
        {
            get { return _uRunMode; }
            set { this.SetProperty(ref this._uRunMode, value, "RunMode"); }
        }
        public ushort RunModeW
        {
            get { return _uRunModeW; }
            set { this.SetProperty(ref this._uRunModeW, value, "RunModeW"); }
        }
        public ushort Pwr
        {
            get { return _uPwr; }
            set { this.SetProperty(ref this._uPwr, value, "Pwr"); }
        }
        /// <summary>
        /// Sent once for each time SetPwr is nonzero when QueueFlags runs.
        /// </summary>
        public ushort PwrW
        {
            get { return _uPwrW; }
            set { this.SetProperty(ref this._uPwrW, value, "PwrW"); }
        }
        
        public bool AlmTimer1
        {
            get { return _bAlmTimer1; }
            set
            {
                this.SetProperty(ref this._bAlmTimer1, value, "AlmTimer1");
            }
        }
        public bool AlmTimer2
        {
            get { return _bAlmTimer2; }
            set { this.SetProperty(ref this._bAlmTimer2, value, "AlmTimer2"); }
        }
        public bool InterLockOpenErr
        {
            get { return _bInterLockOpenErr; }
            set { this.SetProperty(ref this._bInterLockOpenErr, value, "InterLockOpenErr"); }
        }
        public bool LdTempH
        {
            get { return _bLdTempH; }
            set { this.SetProperty(ref this._bLdTempH, value, "LdTempH"); }
        }
        public bool LdTempL
        {
            get { return _bLdTempL; }
            set { this.SetProperty(ref this._bLdTempL, value, "LdTempL"); }
        }
        public bool EnmlTempH
        {
            get { return _bEnmlTempH; }
            set { this.SetProperty(ref this._bEnmlTempH, value, "EnmlTempH"); }
        }
        public bool EnmlTempL
        {
            get { return _bEnmlTempL; }
            set { this.SetProperty(ref this._bEnmlTempL, value, "EnmlTempL"); }
        }
        public bool LhTempH
        {
            get { return _bLhTempH; }
            set { this.SetProperty(ref this._bLhTempH, value, "LhTempH"); }
        }
        public bool LhTempL
        {
            get { return _bLhTempL; }
            set { this.SetProperty(ref this._bLhTempL, value, "LhTempL"); }
        }
        public bool Xl2TempH
        {
            get { return _bXl2TempH; }
            set { this.SetProperty(ref this._bXl2TempH, value, "Xl2TempH"); }
        }
        public bool Xl2TempL
        {
            get { return _bXl2TempL; }
            set { this.SetProperty(ref this._bXl2TempL, value, "Xl2TempL"); }
        }
        public bool Xl1TempH
        {
            get { return _bXl1TempH; }
            set { this.SetProperty(ref this._bXl1TempH, value, "Xl1TempH"); }
        }
        public bool Xl1TempL
        {
            get { return _bXl1TempL; }
            set { this.SetProperty(ref this._bXl1TempL, value, "Xl1TempL"); }
        }
        /// <summary>
        /// Overwritten by Receive after each reply, so a value set here lasts only until then.
        /// </summary>
        public int AlmCount
        {
            get { return _nAlmCount; }
            set { this.SetProperty(ref this._nAlmCount, value, "AlmCount"); }
        }
        public bool MotorSta0
        {
            get { return _bMotorSta0; }
            set { this.SetProperty(ref this._bMotorSta0, value, "MotorSta0"); }
        }
        public bool MotorSta1
        {
            get { return _bMotorSta1; }
            set { this.SetProperty(ref this._bMotorSta1, value, "MotorSta1"); }
        }
        public bool MotorSta2
        {
            get { return _bMotorSta2; }
            set { this.SetProperty(ref this._bMotorSta2, value, "MotorSta2"); }
        }
        public bool MotorSta3
        {
            get { return _bMotorSta3; }
            set { this.SetProperty(ref this._bMotorSta3, value, "MotorSta3"); }
        }
        public bool MotorSta4
        {
            get { return _bMotorSta4; }
            set { this.SetProperty(ref this._bMotorSta4, value, "MotorSta4"); }
        }
        public bool MotorSta5
        {
            get { return _bMotorSta5; }
            set { this.SetProperty(ref this._bMotorSta5, value, "MotorSta5"); }
        }
        public bool MotorSta6
        {
            get { return _bMotorSta6; }
            set { this.SetProperty(ref this._bMotorSta6, value, "MotorSta6"); }
        }
        public bool MotorSta7
        {
            get { return _bMotorSta7; }
            set { this.SetProperty(ref this._bMotorSta7, value, "MotorSta7"); }
        }
        public bool MotorSta8
        {
            get { return _bMotorSta8; }
            set { this.SetProperty(ref this._bMotorSta8, value, "MotorSta8"); }
        }
        public bool MotorSta9
        {
            get { return _bMotorSta9; }
            set { this.SetProperty(ref this._bMotorSta9, value, "MotorSta9"); }
        }
        public bool MotorSta10
        {
            get { return _bMotorSta10; }
            set { this.SetProperty(ref this._bMotorSta10, value, "MotorSta10"); }
        }
        public bool MotorSta11
        {
            get { return _bMotorSta11; }
            set { this.SetProperty(ref this._bMotorSta11, value, "MotorSta11"); }
        }
        public bool MotorSta12
        {
            get { return _bMotorSta12; }
            set { this.SetProperty(ref this._bMotorSta12, value, "MotorSta12"); }
        }
        public ushort SysSte
        {
            get { return _uSysSte; }
            set { this.SetProperty(ref this._uSysSte, value, "SysSte"); }
        }
        /// <summary>
        /// The Param* values are settings stored in config.xml by SaveParam and OpenParam. The
        /// initializers apply until a file has been read.
        /// </summary>
        private bool _bParamDio = true;
        public bool ParamDio
        {
            get { return _bParamDio; }
            set { this.SetProperty(ref this._bParamDio, value, "ParamDio"); }
        }
        private bool _bParamQs = true;
        public bool ParamQs
        {
            get { return _bParamQs; }
            set { this.SetProperty(ref this._bParamQs, value, "ParamQs"); }
        }
        private bool _bParamExt;
        public bool ParamExt
        {
            get { return _bParamExt; }
            set { this.SetProperty(ref this._bParamExt, value, "ParamExt"); }
        }
        private bool _bParamSht = true;
        public bool ParamSht
        {
            get { return _bParamSht; }
            set { this.SetProperty(ref this._bParamSht, value, "ParamSht"); }
        }
        private float _fParamIdi = 5;
        public float ParamIdi
        {
            get { return _fParamIdi; }
            set { this.SetProperty(ref this._fParamIdi, value, "ParamIdi"); }
        }
        private float _fParamIp = 4;
        public float ParamIp
        {
            get { return _fParamIp; }
            set { this.SetProperty(ref this._fParamIp, value, "ParamIp"); }
        }
        private float _fParamIacc = 0.2f;
        public float ParamIacc
        {
            get { return _fParamIacc; }
            set { this.SetProperty(ref this._fParamIacc, value, "ParamIacc"); }
        }
        private float _fParamIdec = 0.5f;
        public float ParamIdec
        {
            get { return _fParamIdec; }
            set { this.SetProperty(ref this._fParamIdec, value, "ParamIdec"); }
        }
        private float _fParamTidi = 6;
        public float ParamTidi
        {
            get { return _fParamTidi; }
            set { this.SetProperty(ref this._fParamTidi, value, "ParamTidi"); }
        }
        private float _fParamTip = 6;
        public float ParamTip
        {
            get { return _fParamTip; }
            set { this.SetProperty(ref this._fParamTip, value, "ParamTip"); }
        }
        private float _fParamTacc = 1;
        public float ParamTacc
        {
            get { return _fParamTacc; }
            set { this.SetProperty(ref this._fParamTacc, value, "ParamTacc"); }
        }
        private float _fParamTdec = 1;
        public float ParamTdec
        {
            get { return _fParamTdec; }
            set { this.SetProperty(ref this._fParamTdec, value, "ParamTdec"); }
        }
        /// <summary>
        /// Holds either a plain password (as typed, or from a file without hashes) or a PBKDF2$
        /// string loaded from the file. PwdMatch accepts both forms.
        /// </summary>
        private string _strPwdEng = "";
        public string PwdEng
        {
            get { return _strPwdEng; }
            set { this.SetProperty(ref this._strPwdEng, value, "PwdEng"); }
        }
        private string _strPwdSu = "";
        public string PwdSu
        {
            get { return _strPwdSu; }
            set { this.SetProperty(ref this._strPwdSu, value, "PwdSu"); }
        }
        public int StartupStep
        {
            get { return _nStartupStep; }
            set { this.SetProperty(ref this._nStartupStep, value, "StartupStep"); }
        }

        /// <summary>
        /// Outgoing lines. QueueFlags inserts them, and each Exchange takes all of them and sends
        /// them before the read command.
        /// </summary>
        public DataQueue DQ = new DataQueue();
        /// <summary>
        /// Raised only when bRequestSt00, bRequestSt01, RequestPC or RequestMS actually changes
        /// value, not on every write.
        /// </summary>
        public event Action RequestChanged;
        /// <summary>
        /// Raised when bSingleMoveBusy changes; bSingleMoveEnable does not raise it.
        /// </summary>
        public event Action SingleMoveChanged;

        private bool _bRequestSt00;
        public bool bRequestSt00
        {
            get { return _bRequestSt00; }
            set
            {
                // SetProperty returns false for an equal value. A reply that repeats the same
                // state therefore does not raise RequestChanged again.
                if (this.SetProperty(ref this._bRequestSt00, value, "bRequestSt00"))
                    RequestChanged?.Invoke();
            }
        }
        private bool _bRequestSt01;
        public bool bRequestSt01
        {
            get { return _bRequestSt01; }
            set
            {
                if (this.SetProperty(ref this._bRequestSt01, value, "bRequestSt01"))
                    RequestChanged?.Invoke();
            }
        }
        private string _strRequestPC;
        public string RequestPC
        {
            get { return _strRequestPC; }
            set
            {
                if (this.SetProperty(ref this._strRequestPC, value, "RequestPC"))
                    RequestChanged?.Invoke();
            }
        }
        private string _strRequestMS;
        public string RequestMS
        {
            get { return _strRequestMS; }
            set
            {
                if (this.SetProperty(ref this._strRequestMS, value, "RequestMS"))
                    RequestChanged?.Invoke();
            }
        }
        private bool _bSingleMoveEnable;
        public bool bSingleMoveEnable
        {
            get { return _bSingleMoveEnable; }
            set { this.SetProperty(ref this._bSingleMoveEnable, value, "bSingleMoveEnable"); }
        }
        private bool _bSingleMoveBusy;
        public bool bSingleMoveBusy
        {
            get { return _bSingleMoveBusy; }
            set
            {
                if (this.SetProperty(ref this._bSingleMoveBusy, value, "bSingleMoveBusy"))
                    SingleMoveChanged?.Invoke();
            }
        }
        /// <summary>
        /// Exchange appends this as its integer value to a &lt;CMD=SingleMove&gt; line at the time
        /// the line is sent, not when it was queued.
        /// </summary>
        private MainWindow.MoveSpeedLevel _smStep;
        public MainWindow.MoveSpeedLevel SMStep
        {
            get { return _smStep; }
            set { this.SetProperty(ref this._smStep, value, "SMStep"); }
        }
        private ushort _uSMAD;
        /// <summary>
        /// Appended after SMStep to a sent &lt;CMD=SingleMove&gt; line, again using the value at
        /// send time.
        /// </summary>
        public ushort SMAD
        {
            get { return _uSMAD; }
            set { this.SetProperty(ref this._uSMAD, value, "SMAD"); }
        }
        /// <summary>
        /// Rebuilds config.xml from scratch with the Param* values and both passwords, replacing
        /// any existing file. The path is relative to the process working directory. Passwords go
        /// through HashPwd: plain ones are stored as salted hashes, and ones already hashed are
        /// written unchanged.
        /// </summary>
        public void SaveParam()
        {
            XElement ralletia = new XElement("miberen");
            // Fixed version tag written into the file; OpenParam does not read it.
            ralletia.SetElementValue("ver", "1.0.18.803");
            XElement laser = new XElement("laser");
            laser.SetElementValue("Dio", ParamDio);
            laser.SetElementValue("Ext", ParamExt);
            laser.SetElementValue("Qs", ParamQs);
            laser.SetElementValue("Sht", ParamSht);
            laser.SetElementValue("Idi", ParamIdi);
            laser.SetElementValue("Ip", ParamIp);
            laser.SetElementValue("Iacc", ParamIacc);
            laser.SetElementValue("Idec", ParamIdec);
            laser.SetElementValue("Tidi", ParamTidi);
            laser.SetElementValue("Tip", ParamTip);
            laser.SetElementValue("Tacc", ParamTacc);
            laser.SetElementValue("Tdec", ParamTdec);
            // Each save draws a new random salt, so saving the same plain password twice gives
            // different text. Stored hashes pass through unchanged.
            laser.SetElementValue("eng", HashPwd(PwdEng));
            laser.SetElementValue("su", HashPwd(PwdSu));
            ralletia.Add(laser);
            // Save overwrites the file. Nothing here catches I/O errors, so they reach the caller.
            ralletia.Save("./config.xml");
        }
        /// <summary>
        /// Loads values in file order using explicit XElement casts. A missing or unparsable
        /// element throws. Values assigned before it stay, and later ones keep their previous
        /// values.
        /// </summary>
        public void OpenParam()
        {
            XElement laser = null;
            try
            {
                XDocument doc = XDocument.Load("./config.xml");
                // Takes the first laser child of whatever root the file has; the name of the root
                // element is not checked.
                laser = doc.Root.Element("laser");
                // The bool and float casts throw on a missing element, while the string casts for
                // the passwords yield null.
                ParamDio = (bool)laser.Element("Dio");
                ParamExt = (bool)laser.Element("Ext");
                ParamQs = (bool)laser.Element("Qs");
                ParamSht = (bool)laser.Element("Sht");
                ParamIdi = (float)laser.Element("Idi");
                ParamIp = (float)laser.Element("Ip");
                ParamIacc = (float)laser.Element("Iacc");
                ParamIdec = (float)laser.Element("Idec");
                ParamTidi = (float)laser.Element("Tidi");
                ParamTip = (float)laser.Element("Tip");
                ParamTacc = (float)laser.Element("Tacc");
                ParamTdec = (float)laser.Element("Tdec");
                PwdEng = (string)laser.Element("eng");
                PwdSu = (string)laser.Element("su");
            }
            catch
            {
                // 文件中没有的密码才用默认值, 某项参数出错不丢掉文件中的密码
                PwdEng = (string)laser?.Element("eng") ?? "123456";
                // If loading failed before the laser element was found, laser is null and both
                // passwords fall back to the defaults. Otherwise each password is taken from the
                // file when its element exists.
                PwdSu = (string)laser?.Element("su") ?? "987654";
            }
        }

        /// <summary>
        /// Marks a stored password as hashed. HashPwd and PwdMatch both test for it, and '$' also
        /// separates the salt and hash fields.
        /// </summary>
        private const string PwdHashHead = "PBKDF2$";
        /// <summary>
        /// Shared by HashPwd and PwdMatch; changing it makes existing stored hashes stop matching.
        /// </summary>
        private const int PwdHashIterations = 100000;

        /// <summary>
        /// 密码以加盐 PBKDF2 散列写入文件; 已是散列的原样返回
        /// </summary>
        private static string HashPwd(string strPwd)
        {
            // Returning a prefixed value unchanged lets SaveParam write back hashes that OpenParam
            // loaded, without hashing them a second time.
            if (strPwd == null || strPwd.StartsWith(PwdHashHead))
                return strPwd;
            // 16 random bytes from the platform cryptographic generator, so each call gets a
            // different salt.
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(strPwd, salt, PwdHashIterations, HashAlgorithmName.SHA256, 32);
            // The result has three '$'-separated fields: the prefix, 24 base64 characters of salt
            // and 44 of hash. Base64 never contains '$', which PwdMatch relies on when it splits.
            return PwdHashHead + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(hash);
        }

        /// <summary>
        /// 输入的密码是否与保存的相符; 旧文件与默认值中的明文密码直接比较
        /// </summary>
        public static bool PwdMatch(string strStored, string strPwd)
        {
            // A stored value without the prefix is plain text and is compared with ==, so two
            // nulls count as a match.
            if (strStored == null || !strStored.StartsWith(PwdHashHead))
                return strStored == strPwd;
            // parts[0] is the prefix text, parts[1] the salt and parts[2] the hash, as HashPwd
            // wrote them.
            string[] parts = strStored.Split('$');
            // Derives again with the stored salt and the same iteration count, hash algorithm and
            // output length as HashPwd.
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(strPwd, Convert.FromBase64String(parts[1]), PwdHashIterations, HashAlgorithmName.SHA256, 32);
            // FixedTimeEquals compares the whole arrays and takes the same time wherever they
            // first differ.
            return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(parts[2]));
        }

        #region 通讯
        /// <summary>
        /// The 28 properties Receive treats as alarms. Each names a bool property of this class,
        /// which Receive and the AlmCount count rely on when they cast to bool.
        /// </summary>
        private static readonly string[] AlarmNames =
        {
            "Xl1TempL", "Xl1TempH", "Xl2TempL", "Xl2TempH", "LhTempL", "LhTempH", "EnmlTempL", "EnmlTempH",
            "LdTempL", "LdTempH", "InterLockOpenErr", "AlmTimer1", "AlmTimer2", "Timer1Err", "Timer2Err",
            "MotorSta0", "MotorSta1", "MotorSta2", "MotorSta3", "MotorSta4", "MotorSta5", "MotorSta6",
            "MotorSta7", "MotorSta8", "MotorSta9", "MotorSta10", "MotorSta11", "MotorSta12",
        };
        /// <summary>
        /// Matches one &lt;Name=Value&gt; pair. The name cannot contain '=', '&lt;' or '&gt;'; the
        /// value may be empty but has no angle brackets. In "&lt;Prf=20&gt;&lt;CMD=Read&gt;" it
        /// finds Prf/20 and CMD/Read.
        /// </summary>
        private static readonly Regex PairPattern = new Regex("<([^=<>]+)=([^<>]*)>");
        /// <summary>
        /// Kept open across calls. Null means the next Exchange opens a new connection.
        /// </summary>
        private TcpClient _tcpClient;
        /// <summary>
        /// Reader and writer wrap the same network stream and are replaced together with
        /// _tcpClient.
        /// </summary>
        private StreamReader _srReply;
        private StreamWriter _swSend;

        /// <summary>
        /// 一次通讯: 发出标志与 DQ 中的命令, 再读取全部数值; 失败时返回 null, 下次重连
        /// </summary>
        public string Exchange(string strIp, int nPort)
        {
            // Runs before connecting, so flags become DQ lines and are cleared even if this call
            // then fails.
            QueueFlags();
            try
            {
                if (_tcpClient == null)
                {
                    // ReceiveTimeout is in milliseconds. A reply slower than one second makes
                    // ReadLine throw an IOException, which is handled below as a lost connection.
                    _tcpClient = new TcpClient(strIp, nPort) { ReceiveTimeout = 1000 };
                    _srReply = new StreamReader(_tcpClient.GetStream(), Encoding.UTF8);
                    // UTF8Encoding(false) writes no byte order mark before the first line, and
                    // NewLine "\n" ends each line with LF alone.
                    _swSend = new StreamWriter(_tcpClient.GetStream(), new UTF8Encoding(false)) { NewLine = "\n" };
                }
                // Lines are written in the order DQ.Take yields them.
                foreach (string strLine in DQ.Take())
                {
                    // 单步移动的参数取发送时的值
                    _swSend.WriteLine(strLine == "<CMD=SingleMove>" ? strLine + Pair("SMStep", (int)SMStep) + Pair("SMAD", SMAD) : strLine);
                }
                // Every exchange ends with the read command and reads one reply line, even when
                // nothing else was queued.
                _swSend.WriteLine("<CMD=Read>");
                // StreamWriter buffers its output. Without Flush the commands would stay in memory
                // while ReadLine waits for the timeout.
                _swSend.Flush();
                string strReply = _srReply.ReadLine();
                // ReadLine returns null when the device closes the connection. Throwing here sends
                // that case through the same reconnect path.
                if (strReply == null)
                    throw new IOException("connection closed");
                // CommStatus is 1 after a reply and 0 after a caught failure.
                CommStatus = 1;
                return strReply;
            }
            catch (Exception e) when (e is SocketException || e is IOException)
            {
                // Dropping the client makes the next call connect again, which also replaces the
                // reader and writer.
                _tcpClient?.Close();
                _tcpClient = null;
                CommStatus = 0;
                // Exceptions other than SocketException and IOException are not caught and reach
                // the caller.
                return null;
            }
        }

        /// <summary>
        /// 把读回的每个数值写入同名属性, 并更新报警列表
        /// </summary>
        public void Receive(string strReply)
        {
            // Accepts the null that Exchange returns on failure and leaves every value as it was.
            if (strReply == null)
                return;
            foreach (Match m in PairPattern.Matches(strReply))
            {
                string strName = m.Groups[1].Value;
                // Names are matched to public properties by exact, case-sensitive name. Unknown
                // names such as CMD and read-only properties are skipped.
                var pi = GetType().GetProperty(strName);
                if (pi == null || !pi.CanWrite)
                    continue;
                object oldValue = pi.GetValue(this);
                // InvariantCulture makes "0.5" parse as one half whatever the system locale, and
                // bool properties accept True or False in any letter case. A value that does not
                // convert throws FormatException, and later pairs are then not applied.
                object newValue = Convert.ChangeType(m.Groups[2].Value, pi.PropertyType, CultureInfo.InvariantCulture);
                // Set through the property, so PropertyChanged and chained events such as
                // RequestChanged fire just as for a UI write.
                pi.SetValue(this, newValue);
                // Only alarm properties whose boxed value really changed reach the log. A reply
                // that repeats a raised alarm adds nothing.
                if (!AlarmNames.Contains(strName) || Equals(oldValue, newValue))
                    continue;
                if ((bool)newValue)
                {
                    // Rising edge: adds a new open entry whose message is the alarm's property
                    // name.
                    AlmMsgLst.Add(new AlarmMessage { Message = strName, Appeared = DateTime.Now });
                }
                else
                {
                    // Falling edge: the latest still-open entry for this alarm gets its end time
                    // and is closed. Earlier closed entries stay untouched.
                    AlarmMessage msg = AlmMsgLst.Last(a => a.Message == strName && !a.IsEliminated);
                    msg.Eliminated = DateTime.Now;
                    msg.IsEliminated = true;
                }
            }
            // Counted after all pairs are applied, so alarms that stayed raised from earlier
            // replies are included too.
            AlmCount = AlarmNames.Count(strName => (bool)GetType().GetProperty(strName).GetValue(this));
        }

        /// <summary>
        /// Formats one pair in invariant culture, the same form Receive parses. Pair("Prf", 20.5f)
        /// gives &lt;Prf=20.5&gt;, and Pair("Qs", true) gives &lt;Qs=True&gt;.
        /// </summary>
        private static string Pair(string strName, object value)
        {
            return "<" + strName + "=" + Convert.ToString(value, CultureInfo.InvariantCulture) + ">";
        }

        /// <summary>
        /// Inserts the line only when the flag is set, then clears the caller's field through ref,
        /// so each request is sent once. The caller builds the line before the test, even when the
        /// flag is clear.
        /// </summary>
        private void Queue(ref bool bFlag, string strLine)
        {
            if (bFlag)
            {
                DQ.Insert(strLine);
                bFlag = false;
            }
        }

        /// <summary>
        /// 把各写入标志转为 DQ 中的行, 并清除标志
        /// </summary>
        private void QueueFlags()
        {
            // Setpoints first: each sends its XW value under the read-back name that Receive later
            // updates.
            Queue(ref SetPrfW, Pair("Prf", PrfW));
            Queue(ref SetPwmW, Pair("Pwm", PwmW));
            Queue(ref SetIdiW, Pair("Idi", IdiW));
            Queue(ref SetIdiMaxW, Pair("IdiMax", IdiMaxW));
            Queue(ref SetIdiAutoW, Pair("IdiAuto", IdiAutoW));
            Queue(ref SetTk1SetW, Pair("Tk1Set", Tk1SetW));
            Queue(ref SetTk2SetW, Pair("Tk2Set", Tk2SetW));
            Queue(ref SetTevMinW, Pair("TevMin", TevMinW));
            Queue(ref SetTevMaxW, Pair("TevMax", TevMaxW));
            Queue(ref SetTlaSetW, Pair("TlaSet", TlaSetW));
            Queue(ref SetTlaMinW, Pair("TlaMin", TlaMinW));
            Queue(ref SetTlaMaxW, Pair("TlaMax", TlaMaxW));
            Queue(ref SetTldW, Pair("TldSet", TldSetW));
            Queue(ref SetTldMinW, Pair("TldMin", TldMinW));
            Queue(ref SetTldMaxW, Pair("TldMax", TldMaxW));
            Queue(ref SetTstartup, Pair("Tstartup", TstartupW));
            Queue(ref SetFpl, Pair("Fpl", FplW));
            Queue(ref SetMotorSta, Pair("MotorSta", MotorStaW));
            // SetPwr is an int, so it is tested and reset here instead of going through Queue.
            if (SetPwr != 0)
            {
                DQ.Insert(Pair("Pwr", PwrW));
                SetPwr = 0;
            }

            // 开关量: 从读回状态取反
            Queue(ref SetDio, Pair("Dio", !Dio));
            Queue(ref SetQsExt, Pair("QsExt", !QsExt));
            Queue(ref SetQs, Pair("Qs", !Qs));
            Queue(ref SetSht, Pair("Sht", !Sht));
            Queue(ref SetMode, Pair("Mode", !Mode));
            // Numeric switches follow the same rule as the bool ones above. A read value of 0
            // sends 1 and any other value sends 0, so GateMode 2 sends <GateMode=0>.
            Queue(ref SetFps, Pair("Fps", Fps == 0 ? 1 : 0));
            Queue(ref SetGateMode, Pair("GateMode", GateMode == 0 ? 1 : 0));
            Queue(ref SetModuSel, Pair("ModuSel", ModuSel == 0 ? 1 : 0));
            Queue(ref SetDeviceModeW, Pair("DeviceMode", DeviceMode == 0 ? 1 : 0));
            Queue(ref SetRunModeW, Pair("RunMode", RunMode == 0 ? 1 : 0));

            // Sends the Rst command rather than an Rst value.
            Queue(ref SetRst, "<CMD=Rst>");
            Queue(ref BMoveF, "<CMD=MoveF>");
            Queue(ref BMoveB, "<CMD=MoveB>");
            Queue(ref BMotorZero, "<CMD=MotorZero>");
            // Two pairs on one line: with Pul 50 this queues <CMD=MicroMoveF><Pul=50>.
            Queue(ref BMicroMoveF, "<CMD=MicroMoveF>" + Pair("Pul", Pul));
            Queue(ref BMicroMoveB, "<CMD=MicroMoveB>" + Pair("Pul", Pul));

            // The verify code is sent once per request, and IsCodeUpdated is set at queuing time.
            if (SetVerifyCode)
            {
                DQ.Insert(Pair("CtVerifyCode", string.Join(",", CtVerifyCode)));
                SetVerifyCode = false;
                IsCodeUpdated = true;
            }
            // WaitforWriteDone is the trigger. After queuing, the state goes back to Initial, so
            // the code is sent once per trigger.
            if (VerifyCodeStateClearTimer1 == VerifyCodeState.WaitforWriteDone)
            {
                DQ.Insert(Pair("ClearTimer1", string.Join(",", VerifyCodeClearTimer1)));
                VerifyCodeStateClearTimer1 = VerifyCodeState.Initial;
            }
            if (VerifyCodeStateClearTimer2 == VerifyCodeState.WaitforWriteDone)
            {
                DQ.Insert(Pair("ClearTimer2", string.Join(",", VerifyCodeClearTimer2)));
                VerifyCodeStateClearTimer2 = VerifyCodeState.Initial;
            }
        }
        #endregion

    }
}
