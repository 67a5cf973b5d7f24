using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Device;
using Xunit;

namespace Bravevia.IMotion.Tests.Drive
{
    /// <summary>
    /// Tests that talk to a <see cref="SimulatedDrive"/> run one after another (the CX stand-in reads its address from
    /// the environment). Every test that shows forms joins this collection too: Mono's WinForms serves its shared
    /// windows from the first thread that made controls, and forms made on other threads later stop getting messages.
    /// </summary>
    [CollectionDefinition(SimulatedDrive.Collection, DisableParallelization = true)]
    public sealed class SimulatedDriveCollection { }

    /// <summary>
    /// The simulated drive (stubs/DriveSim, copied beside the tests) as a child process, reached through the CX adapter
    /// stand-in (libControlCANFD.so beside the tests) on a free loopback port. <see cref="Host"/> is a
    /// <see cref="HostComputer"/> with a real <see cref="CXCANFDAnalyzer"/>, opened at 1M/5M, drive index 0 bound
    /// to the drive's node. Dispose closes the host and kills the simulator.
    /// Use in a class marked <c>[Collection(SimulatedDrive.Collection)]</c>: <c>using (var sim = new SimulatedDrive()) { ... }</c>.
    /// </summary>
    public sealed class SimulatedDrive : IDisposable
    {
        public const string Collection = "SimulatedDrive";
        public const uint NomBaud = 1000000, DatBaud = 5000000;
        public const uint CxDeviceType = 41;

        private Process process;
        private readonly StringBuilder log = new StringBuilder();

        /// <summary>Starts the simulator (<paramref name="simulatorArgs"/>: more DriveSim arguments, e.g. "--node 5").</summary>
        /// <param name="open">false: the host is made but not opened and no drive index is bound.</param>
        public SimulatedDrive(string simulatorArgs = "", bool open = true, byte node = 1)
        {
            Node = node;
            try { Start(simulatorArgs, open, node); }
            catch { Dispose(); throw; }
        }

        private void Start(string simulatorArgs, bool open, byte node)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            var exe = Path.Combine(dir, "DriveSim.exe");
            var start = new ProcessStartInfo("mono", $"\"{exe}\" --pty-link none --cx 127.0.0.1:0 --exit-on-eof --node {node} {simulatorArgs}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,   // the simulator stops when this process dies (--exit-on-eof)
                WorkingDirectory = dir,
            };
            process = Process.Start(start);
            var ready = new ManualResetEventSlim();
            DataReceivedEventHandler collect = (s, e) =>
            {
                if (e.Data == null) return;
                lock (log) log.AppendLine(e.Data);
                if (e.Data.StartsWith("CX ")) CxAddress = e.Data.Substring(3).Trim();
                if (e.Data.StartsWith("READY")) ready.Set();
            };
            process.OutputDataReceived += collect;
            process.ErrorDataReceived += collect;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (!ready.Wait(TimeSpan.FromSeconds(20)) || CxAddress == null)
            {
                throw new InvalidOperationException("DriveSim did not start:\n" + Log);
            }

            // The stand-in library connects to the address in this variable when a channel starts.
            Environment.SetEnvironmentVariable("DRIVESIM_CX_ADDR", CxAddress);
            Analyzer = NewAnalyzer();
            Host = new HostComputer(Analyzer);
            if (open)
            {
                if (!Host.Open(NomBaud, DatBaud))
                    throw new InvalidOperationException("CX stand-in did not open:\n" + Log);
                Host.PreseedDriveSlotFromDiscovery(0, node);
            }
        }

        /// <summary>The drive's node id.</summary>
        public byte Node { get; }

        /// <summary>Where the simulator listens for the CX stand-in (host:port).</summary>
        public string CxAddress { get; private set; }

        public HostComputer Host { get; private set; }

        public CXCANFDAnalyzer Analyzer { get; private set; }

        /// <summary>What the simulator printed so far.</summary>
        public string Log { get { lock (log) return log.ToString(); } }

        /// <summary>A new CX analyzer on the stand-in device (as discovery makes it); not opened.</summary>
        public static CXCANFDAnalyzer NewAnalyzer() => new CXCANFDAnalyzer
        {
            DeviceTypeId = CxDeviceType,
            UsbDeviceIndex = 0,
            CanChannelIndex = 0,
            SuppressTransmitErrorDialog = true,
        };

        public void Dispose()
        {
            try { Host?.Close(); } catch { }
            if (process == null) return;
            try { if (!process.HasExited) process.Kill(); } catch { }
            try { process.WaitForExit(5000); } catch { }
            process.Dispose();
            process = null;
        }
    }
}
