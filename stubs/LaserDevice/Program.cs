// Stand-in for the laser's controller board: starts LaserDevice on 127.0.0.1.
// Arguments: [port] [Name=Value ...]; port 5020 by default, 0 takes a free one.
using System;
using System.Linq;
using System.Threading;

namespace ralletia.stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            bool bPort = args.Length > 0 && int.TryParse(args[0], out _);
            LaserDevice device = new LaserDevice(bPort ? int.Parse(args[0]) : 5020);
            foreach (string strArg in args.Skip(bPort ? 1 : 0))
                device.Set(strArg);
            device.Start();
            Console.WriteLine("laser device stand-in listening on 127.0.0.1:" + device.Port + "; type Name=Value to set a value");

            string strLine;
            while ((strLine = Console.ReadLine()) != null)
                device.Set(strLine);
            Thread.Sleep(Timeout.Infinite);     // keeps serving after console input ends
        }
    }
}
