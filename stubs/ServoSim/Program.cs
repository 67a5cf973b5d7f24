// Stand-in for a servo drive spoken to over a serial line (the ENQ/EOT handshake of Bravevia.IMotion.Data.Channel)
// and for an HSPY bench power supply (Modbus RTU), each behind its own pseudo-terminal.
// Usage: mono ServoSim.exe [--link PATH|none] [--psu-link PATH|none] [--catalog FILE.sql] [--verbose]
// Environment defaults: SERVOSIM_LINK (/dev/ttyS40), SERVOSIM_PSU_LINK (/dev/ttyS41), SERVOSIM_CATALOG.
// Mono 6.8 needs LD_PRELOAD=stubs/native/libptyshim.so in the process that opens the port.
using System;
using System.IO;
using System.Threading;

namespace ServoSim
{
    static class Program
    {
        static int Main(string[] args)
        {
            string Arg(string name, string env, string dflt)
            {
                int i = Array.IndexOf(args, name);
                if (i >= 0 && i + 1 < args.Length) return args[i + 1];
                return Environment.GetEnvironmentVariable(env) is string e && e.Length > 0 ? e : dflt;
            }
            string catalog = DriveSim.Catalog.Find(Arg("--catalog", "SERVOSIM_CATALOG", null));

            var drive = new ServoDrive(catalog != null ? File.ReadAllText(catalog) : null) { Verbose = Array.IndexOf(args, "--verbose") >= 0 };
            Pty drivePty = null, psuPty = null;
            string link = Arg("--link", "SERVOSIM_LINK", "/dev/ttyS40");
            if (link != "none")
            {
                drivePty = new Pty(link, drive.Input);
                drive.Output = drivePty.Output;
                Console.WriteLine("DRIVE {0} {1} ({2} parameters)", drivePty.SlavePath, link, drive.Parameters.Count);
            }
            string psuLink = Arg("--psu-link", "SERVOSIM_PSU_LINK", "/dev/ttyS41");
            if (psuLink != "none")
            {
                var psu = new PowerSupply();
                psuPty = new Pty(psuLink, psu.Input);
                psu.Output = psuPty.Output;
                Console.WriteLine("PSU {0} {1}", psuPty.SlavePath, psuLink);
            }
            Console.WriteLine("READY");
            Console.Out.Flush();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { drivePty?.RemoveLink(); psuPty?.RemoveLink(); };
            Console.CancelKeyPress += (s, e) => { drivePty?.RemoveLink(); psuPty?.RemoveLink(); };
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
