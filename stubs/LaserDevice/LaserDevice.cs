// Stand-in for the laser's controller board, not the board itself: it keeps the values that the
// program reads and writes in a table and answers the program's TCP line protocol on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ralletia.stubs
{
    public class LaserDevice
    {
        private static readonly Regex PairPattern = new Regex("<([^=<>]+)=([^<>]*)>");
        private readonly TcpListener _listener;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>
        {
            ["SysSte"] = "4",
            ["bSingleMoveEnable"] = "True",
            ["bRequestSt00"] = "False",
            ["bRequestSt01"] = "False",
            ["RequestPC"] = "MS",
            ["RequestMS"] = "HMI",
            ["MotorRead"] = "0",
        };

        public LaserDevice(int nPort)
        {
            _listener = new TcpListener(IPAddress.Loopback, nPort);
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        public string this[string strName]
        {
            get { lock (_values) return _values.TryGetValue(strName, out string strValue) ? strValue : null; }
            set { lock (_values) _values[strName] = value; }
        }

        /// <summary>
        /// Sets a value from a "Name=Value" text, as given on the command line or the console.
        /// </summary>
        public void Set(string strAssignment)
        {
            int nEq = strAssignment.IndexOf('=');
            if (nEq > 0)
                this[strAssignment.Substring(0, nEq).Trim()] = strAssignment.Substring(nEq + 1).Trim();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is InvalidOperationException)
            {
                // stopped
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                    StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { NewLine = "\n" };
                    string strLine;
                    while ((strLine = reader.ReadLine()) != null)
                    {
                        string strReply = Handle(strLine);
                        if (strReply != null)
                        {
                            writer.WriteLine(strReply);
                            writer.Flush();
                        }
                    }
                }
                catch (IOException)
                {
                    // the program closed the connection
                }
            }
        }

        /// <summary>
        /// Handles one line: a command when it holds a CMD pair, else a write of each pair.
        /// Returns the answer line, or null when the line has none.
        /// </summary>
        public string Handle(string strLine)
        {
            Dictionary<string, string> pairs = PairPattern.Matches(strLine).ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            lock (_values)
            {
                if (!pairs.TryGetValue("CMD", out string strCmd))
                {
                    foreach (KeyValuePair<string, string> pair in pairs)
                    {
                        _values[pair.Key] = pair.Value;
                        if (pair.Key == "Pwr")
                            _values["SysSte"] = pair.Value == "1" ? "5" : "6";      // 5 running, 6 shutting down
                    }
                    return null;
                }
                switch (strCmd)
                {
                    case "Read":
                        string strReply = string.Concat(_values.Select(v => "<" + v.Key + "=" + v.Value + ">"));
                        if (this["bSingleMoveBusy"] == "True")
                            _values["bSingleMoveBusy"] = "False";                     // reported once, then done
                        return strReply;
                    case "RU00":
                        Flip("bRequestSt00");
                        break;
                    case "RU11":
                        Flip("bRequestSt01");
                        break;
                    case "SingleMove":
                        _values["bSingleMoveBusy"] = "True";
                        Move(pairs["SMStep"] == "0" ? 1 : 10);
                        break;
                    case "MoveF":
                        Move(100);
                        break;
                    case "MoveB":
                        Move(-100);
                        break;
                    case "MotorZero":
                        _values["MotorRead"] = "0";
                        break;
                    case "MicroMoveF":
                        Move(float.Parse(pairs["Pul"], CultureInfo.InvariantCulture));
                        break;
                    case "MicroMoveB":
                        Move(-float.Parse(pairs["Pul"], CultureInfo.InvariantCulture));
                        break;
                    case "Rst":
                        // Reset clears the temperature and interlock alarms. The encrypt-timer alarms
                        // (AlmTimer1, AlmTimer2, Timer1Err, Timer2Err) are an expiry check: this
                        // stand-in accepts no code and never clears them.
                        foreach (string strName in _values.Keys.Where(k => k.EndsWith("TempL") || k.EndsWith("TempH") || k == "InterLockOpenErr").ToList())
                            _values[strName] = "False";
                        break;
                }
                return null;
            }
        }

        private void Flip(string strName)
        {
            _values[strName] = _values[strName] == "True" ? "False" : "True";
        }

        private void Move(float fSteps)
        {
            float fRead = float.Parse(_values["MotorRead"], CultureInfo.InvariantCulture) + fSteps;
            _values["MotorRead"] = fRead.ToString(CultureInfo.InvariantCulture);
        }
    }
}
