// Stand-in for a servo drive on a CAN-FD bus, reachable through two adapter stand-ins (SLCAN pty, CX library).
// Usage: mono DriveSim.exe [--node N] [--model TEXT] [--pty-link PATH|none] [--cx HOST:PORT|none]
//                          [--catalog FILE.sql] [--tick-ms MS] [--speed-cap RPM] [--verbose] [--exit-on-eof]
// --speed-cap: a faulty drive whose motor never turns faster than RPM (DRIVESIM_SPEED_CAP).
// Environment defaults: DRIVESIM_PTY_LINK (/dev/ttyACM9), DRIVESIM_CX_ADDR (127.0.0.1:29536), DRIVESIM_CATALOG.
using System;
using System.IO;
using System.Threading;

namespace DriveSim
{
    static class Program
    {
        static int Main(string[] args)
        {
            string Arg(string name, string env, string dflt)
            {
                int i = Array.IndexOf(args, name);
                if (i >= 0 && i + 1 < args.Length) return args[i + 1];
                return Environment.GetEnvironmentVariable(env ?? "") is string e && e.Length > 0 ? e : dflt;
            }

            string catalog = Catalog.Find(Arg("--catalog", "DRIVESIM_CATALOG", null));
            if (catalog == null || !File.Exists(catalog))
            {
                Console.Error.WriteLine("parameter catalog not found: " + (catalog ?? Catalog.Relative) + " (give --catalog FILE.sql)");
                return 2;
            }
            var table = Catalog.Load(File.ReadAllText(catalog));

            var drive = new Drive(table, Arg("--model", "DRIVESIM_MODEL", "CDA042"))
            {
                AppNode = byte.Parse(Arg("--node", "DRIVESIM_NODE", "1")),
                TickMs = double.Parse(Arg("--tick-ms", "DRIVESIM_TICK_MS", "10"), System.Globalization.CultureInfo.InvariantCulture),
                SpeedCap = double.Parse(Arg("--speed-cap", "DRIVESIM_SPEED_CAP", "Infinity"), System.Globalization.CultureInfo.InvariantCulture),
            };
            var bus = new Bus(drive) { Verbose = Array.IndexOf(args, "--verbose") >= 0 };

            string link = Arg("--pty-link", "DRIVESIM_PTY_LINK", "/dev/ttyACM9");
            SlcanPty pty = null;
            if (link != "none")
            {
                pty = new SlcanPty(bus, link);
                bus.Attach(pty);
                Console.WriteLine("PTY {0} {1}", pty.SlavePath, link);
            }

            string cx = Arg("--cx", "DRIVESIM_CX_ADDR", "127.0.0.1:29536");
            if (cx != "none")
            {
                var server = new CxServer(bus, cx);
                Console.WriteLine("CX {0}", server.Endpoint);
            }

            Console.WriteLine("CATALOG {0} ({1} parameters)", catalog, table.Count);
            Console.WriteLine("READY node {0} model {1} bit rate {2}/{3}", drive.AppNode, Arg("--model", "DRIVESIM_MODEL", "CDA042"), drive.NomBps, drive.DatBps);
            Console.Out.Flush();
            Console.CancelKeyPress += (s, e) => pty?.RemoveLink();
            if (Array.IndexOf(args, "--exit-on-eof") >= 0)   // a parent that dies closes our stdin: stop with it
            {
                while (Console.In.ReadLine() != null) { }
                pty?.RemoveLink();
                return 0;
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
