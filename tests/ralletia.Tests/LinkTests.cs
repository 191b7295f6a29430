using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ralletia;
using ralletia.stubs;
using Xunit;

namespace ralletia.Tests
{
    /// <summary>
    /// Each job through LaserController as MainWindow joins it: flags or DQ, Exchange, Receive,
    /// against the device stand-in on a free port.
    /// </summary>
    public class LinkTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, and Port reads the bound one once Start has
        /// run.
        /// </summary>
        private readonly LaserDevice _device = new LaserDevice(0);
        private readonly LaserController _ls = new LaserController();

        public LinkTests()
        {
            _device.Start();
        }

        public void Dispose()
        {
            _device.Stop();
        }

        private void Tick()
        {
            // The reply text returned by Exchange goes straight into Receive. The last test shows
            // Exchange returning null when nothing listens.
            _ls.Receive(_ls.Exchange("127.0.0.1", _device.Port));
        }

        [Fact]
        public void ValueWritesComeBackUnderTheReadBackName()
        {
            _ls.PrfW = 12.5f;
            _ls.SetPrfW = true;
            _ls.TldSetW = 30;
            _ls.SetTldW = true;
            Tick();

            Assert.Equal(12.5f, _ls.Prf);
            Assert.Equal(30f, _ls.TldSet);
            Assert.False(_ls.SetPrfW);
            Assert.False(_ls.SetTldW);
        }

        [Fact]
        public void SwitchesAndModesFlipFromTheReadBackState()
        {
            _ls.SetDio = true;
            _ls.SetGateMode = true;
            Tick();
            Assert.True(_ls.Dio);
            Assert.Equal(1, _ls.GateMode);

            _ls.SetDio = true;
            _ls.SetGateMode = true;
            Tick();
            // The second pass toggles from the state read back by the first: Dio goes from true to
            // false, and GateMode goes from 1 to 0.
            Assert.False(_ls.Dio);
            Assert.Equal(0, _ls.GateMode);
        }

        [Fact]
        public void PowerOnAndOff()
        {
            _ls.PwrW = 1;
            _ls.SetPwr = 2;
            Tick();
            Assert.Equal(1, _ls.Pwr);
            Assert.Equal(5, _ls.SysSte);
            Assert.Equal(0, _ls.SetPwr);

            _ls.PwrW = 0;
            _ls.SetPwr = 1;
            Tick();
            Assert.Equal(0, _ls.Pwr);
            Assert.Equal(SYSTEM_STE.SHUTDOWNING, _ls.SysSte);
        }

        [Fact]
        public void MotorMovesForwardMicroBackAndZero()
        {
            _ls.BMoveF = true;
            Tick();
            Assert.Equal(100f, _ls.MotorRead);

            _ls.Pul = 7;
            _ls.BMicroMoveB = true;
            Tick();
            // Worked numbers: MoveF adds 100, then MicroMoveB with Pul 7 subtracts 7, giving 93.
            // MotorZero then sets it back to 0.
            Assert.Equal(93f, _ls.MotorRead);

            _ls.BMotorZero = true;
            Tick();
            Assert.Equal(0f, _ls.MotorRead);
        }

        [Fact]
        public void ResetClearsATemperatureAlarmButNotTheEncryptTimer()
        {
            _device["Xl1TempH"] = "True";
            _device["AlmTimer1"] = "True";
            Tick();
            Assert.True(_ls.Xl1TempH);

            _ls.SetRst = true;
            _ls.VerifyCodeClearTimer1 = new ushort[] { 1, 2, 3, 4 };
            _ls.VerifyCodeStateClearTimer1 = VerifyCodeState.WaitforWriteDone;
            Tick();

            Assert.False(_ls.Xl1TempH);
            // The code words are expected at the device as comma-joined decimals, after which the
            // clear-timer state returns to Initial.
            Assert.Equal("1,2,3,4", _device["ClearTimer1"]);
            Assert.Equal(VerifyCodeState.Initial, _ls.VerifyCodeStateClearTimer1);
            Assert.True(_ls.AlmTimer1);
            Assert.Equal(1, _ls.AlmCount);
        }

        [Fact]
        public void VerifyCodeReachesTheDevice()
        {
            _ls.CtVerifyCode = new ushort[] { 0x3132, 0x3334, 0, 0 };
            _ls.SetVerifyCode = true;
            Tick();

            // 0x3132 is 12594 and 0x3334 is 13108, so the words arrive in decimal form, joined by
            // commas.
            Assert.Equal("12594,13108,0,0", _device["CtVerifyCode"]);
            Assert.True(_ls.IsCodeUpdated);
            Assert.False(_ls.SetVerifyCode);
        }

        [Fact]
        public void ControlRequestsFlipTheFlagsAndRaiseRequestChanged()
        {
            // This Tick runs before the handler is attached, so any event it raises is not
            // counted.
            Tick();
            int nChanged = 0;
            _ls.RequestChanged += () => nChanged++;

            _ls.DQ.Insert("<CMD=RU00>");
            Tick();
            Assert.True(_ls.bRequestSt00);
            Assert.Equal(1, nChanged);

            _ls.DQ.Insert("<CMD=RU11>");
            Tick();
            Assert.True(_ls.bRequestSt01);
            Assert.Equal(2, nChanged);

            _ls.DQ.Insert("<CMD=RU00>");
            Tick();
            Assert.False(_ls.bRequestSt00);
        }

        [Fact]
        public void SingleMoveReportsBusyThenDone()
        {
            List<bool> busy = new List<bool>();
            _ls.SingleMoveChanged += () => busy.Add(_ls.bSingleMoveBusy);

            _ls.SMAD = 0;
            _ls.DQ.Insert("<CMD=SingleMove>");
            Tick();
            Tick();

            Assert.Equal(new[] { true, false }, busy);
            Assert.Equal(1f, _ls.MotorRead);
        }

        [Fact]
        public void AlarmAppearsAndClearsInTheList()
        {
            _device["LdTempL"] = "True";
            Tick();
            Tick();
            AlarmMessage msg = Assert.Single(_ls.AlmMsgLst);
            Assert.Equal("LdTempL", msg.Message);
            Assert.False(msg.IsEliminated);
            Assert.Equal(1, _ls.AlmCount);

            _device["LdTempL"] = "False";
            Tick();
            // When the alarm clears, the same AlarmMessage object stays in the list, marked
            // eliminated, and AlmCount counts only alarms that are still active.
            Assert.Same(msg, Assert.Single(_ls.AlmMsgLst));
            Assert.True(msg.IsEliminated);
            Assert.Equal(0, _ls.AlmCount);
        }

        [Fact]
        public void NoDeviceGivesNullThenConnectsOnceItListens()
        {
            // A listener started and stopped on port 0 leaves a port that is expected to be free
            // when the first Exchange runs, so that call fails with null and CommStatus 0.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int nPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            Assert.Null(_ls.Exchange("127.0.0.1", nPort));
            Assert.Equal(0, _ls.CommStatus);

            LaserDevice device = new LaserDevice(nPort);
            device.Start();
            try
            {
                // The new device's default table holds SysSte 4, so the raw reply contains that
                // pair.
                Assert.Contains("<SysSte=4>", _ls.Exchange("127.0.0.1", nPort));
                Assert.Equal(1, _ls.CommStatus);
            }
            finally
            {
                device.Stop();
            }
        }
    }
}
