// Example caller of the servo library: first the EtherCAT layer over the master stand-in (in this process,
// no port needed); then opens the drive's serial port, identifies the drive, sets up AppService and runs the
// targets' jobs; then drives the bench power supply through HSPYChannel.
// Usage: mono ServoExample.exe [DRIVE_PORT] [PSU_PORT]   (defaults /dev/ttyS40, /dev/ttyS41)
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Servo;
using ServoSim;

namespace ServoExample
{
    /// <summary>The power supply on a named port (HSPYChannel itself takes the first port found).</summary>
    class PowerSupplyChannel : HSPYChannel
    {
        /// <summary>
        /// Replaces the Transmitter with one bound to the given port at 9600 baud.
        /// </summary>
        public PowerSupplyChannel(string portName) => Transmitter = new SerialPortTransmitter(portName) { BaudRate = 9600 };
    }

    static class Program
    {
        static int Main(string[] args)
        {
            // The first argument names the drive port and the second the power-supply port; each
            // falls back to its default when missing.
            string port = args.Length > 0 ? args[0] : "/dev/ttyS40", psuPort = args.Length > 1 ? args[1] : "/dev/ttyS41";
            const byte axis = 0;
            // EtherCAT() ends with AppService.Clear, so the Initialize further down starts from an
            // empty service for the serial drive.
            EtherCAT();

            // Identify the drive
            var transmitter = new SerialPortTransmitter(port);
            var info = transmitter.GetChannel().GetDeviceInfo();
            // No answer or an unrecognised model ends the run with exit code 1 before AppService
            // is set up.
            if (info == null || info.UnknownModel)
            {
                Console.WriteLine($"no drive on {port}");
                return 1;
            }
            Console.WriteLine($"drive: {info.OriginalModel} series {info.SeriesNo} DSP {info.DSPVersion} FPGA {info.FPGAVersion} boot={info.IsBoot} registers {info.RegisterCount}");
            // Initialize has to come before AppService.Driver and every target used below, as all
            // of them are taken from AppService.
            AppService.Initialize(info);
            var driver = AppService.Driver;
            Console.WriteLine($"connect: {driver.Connect()} ({driver.DisplayedModel}, {driver.ServoAxisNum} axis)");

            // Parameters: read, write one, save, reset to defaults
            var pt = AppService.ParameterTarget;
            // Only the axis-0 entries are kept, so every read and print below works on one axis.
            var prs = pt.EffectiveParameters.Where(p => p.Axis == axis).ToArray();
            // EEP, property and RAM values are read in that order inside one interpolated string,
            // each call's result printed in place.
            Console.WriteLine($"parameters: read EEP {pt.ReadEEPValues(prs, ExecuteMode.Sync, true)}, properties {pt.ReadInfoValues(prs, ExecuteMode.Sync)}, RAM {pt.ReadRAMValues(prs, ExecuteMode.Sync)}");
            foreach (var p in prs.Take(4))
                Console.WriteLine($"  Pr{p.PrIndex}.{p.PrSubIndex:D2} {p.Names?.FirstOrDefault()}: EEP {p.EEPValue} RAM {p.RAMValue} default {p.DEFValue} [{p.Min}..{p.Max}]");
            // Pr1.00 is axis 0, index 1, sub-index 0, the same numbering the listing above prints
            // as Pr{index}.{sub:D2}.
            var gain = pt.GetParameter(axis, 1, 0);
            gain.WriteSync(600);
            Console.WriteLine($"  write Pr1.00 = 600: RAM now {gain.ReadRam()}");
            // Only the object's EEPValue is set here; the Save call that follows is what the print
            // then checks through ReadEEPValueSync.
            gain.EEPValue = 650;
            Console.WriteLine($"  save: {pt.Save(axis, ExecuteMode.Sync)}, EEP read back {gain.ReadEEPValueSync()}");
            // RollBackParam reports its code through the out parameter, and the last read shows
            // whether 650 was replaced.
            Console.WriteLine($"  reset to defaults: {pt.RollBackParam(axis, ExecuteMode.Sync, out var code)} (code {code}), EEP now {gain.ReadEEPValueSync()}");

            // Status and monitor values
            var bt = AppService.BaseTarget;
            var tt = AppService.TrialRunTarget;
            // status, lvt, name and address can come back null, which is why the print goes
            // through ?. on them.
            tt.ReadServoStatus(axis, ExecuteMode.Sync, out var status);
            bt.ReadDriverLVT(axis, ExecuteMode.Sync, out var lvt);
            bt.ReadAxisName(axis, ExecuteMode.Sync, out var name);
            bt.ReadAxisAddress(axis, ExecuteMode.Sync, out var address);
            Console.WriteLine($"status: 0x{status?.Status:X} boot={status?.IsBoot}; axis '{name}' address {address?.Address}; bus {lvt?.SupplyVoltage} V, {lvt?.DriverTemperature} °C");

            // Monitor: four values read in a loop take their turns; pins and their functions
            var latest = new System.Collections.Concurrent.ConcurrentDictionary<MonitorConfig.Type2, object>();
            // The handler keeps only the latest value of each monitor type; the dictionary is
            // printed once both passes are done.
            AppService.MonitorTarget.Management.ValueChanged += (a, type, value) => latest[type] = value;
            // First pass starts the four reads with ExecuteMode.Loop and lets values gather for
            // one second; the second pass makes the same calls with ExecuteMode.Revoke and no
            // pause.
            foreach (var mode in new[] { ExecuteMode.Loop, ExecuteMode.Revoke })
            {
                bt.ReadSpeed(axis, mode, out _); bt.ReadCmdPulse(axis, mode, out _); bt.ReadDriverLVT(axis, mode, out _); bt.ReadTorque(axis, mode, out _);
                Thread.Sleep(mode == ExecuteMode.Loop ? 1000 : 0);
            }
            Console.WriteLine($"monitor: {string.Join(", ", latest.Select(p => $"{p.Key} {p.Value}"))}");
            var pins = AppService.PinTarget;
            pins.RefreshPinInfos(ExecuteMode.Sync);
            // The pins are listed first, then output 0 is forced on; both happen inside one
            // string, left to right.
            Console.WriteLine($"pins: {string.Join(", ", pins.PhysicalInfos[axis].Select(p => $"{p.Name} {p}"))}; force SO1 on {pins.PortOutputForced(axis, new[] { 0 }, true)}");
            // Read again after forcing and before UpdateMonitorItems, so the monitor lists below
            // are built from the pin state after the change.
            pins.RefreshPinInfos(ExecuteMode.Sync);
            AppService.MonitorTarget.UpdateMonitorItems();
            // Single throws unless exactly one output pin of axis 0 is named SO1.
            var so1 = AppService.MonitorTarget.PinsOut[axis].Single(p => p.OriginalPin.Name == "SO1");
            // The forced output is released again at the end of this same line.
            Console.WriteLine($"  monitor: {so1.OriginalPin.Name} {(so1.Value ? "on" : "off")}, functions on: {string.Join(", ", AppService.MonitorTarget.FunctionOut[axis].Where(p => p.Value).Select(p => p.Token))}; force off {pins.PortOutputForced(axis, new[] { 0 }, false)}");

            // Trial run: jog forward for a while
            Console.WriteLine($"trial run: window {tt.EnableTrialRun(true)}, speed {tt.SetParameter(axis, TrialRunUse.Motion, TrialParam.SpeedJog, 300)}, servo on {tt.TurnOnServo(axis)}, jog + {tt.JogTrialRun(axis, true)}");
            // Five back-to-back readings with no pause between them, taken after the jog was
            // started.
            for (int i = 0; i < 5; i++)
            {
                bt.ReadSpeed(axis, ExecuteMode.Sync, out var speed);
                bt.ReadCmdPulse(axis, ExecuteMode.Sync, out var pulse);
                Console.WriteLine($"  speed {speed}, command pulse {pulse}");
            }
            // State and servo status are read before StopTrialRun on the line after the print.
            tt.ReadTrialRunState(axis, ExecuteMode.Sync, out var state);
            tt.ReadServoStatus(axis, ExecuteMode.Sync, out status);
            Console.WriteLine($"  state: moving {state.Moving}, position {state.CurPulse}; servo on {tt.ServoON[axis]}");
            // Stop, servo off and closing the trial-run window run in this order, left to right in
            // the string.
            Console.WriteLine($"  stop {tt.StopTrialRun(axis)}, servo off {tt.TurnOffServo(axis)}, window {tt.EnableTrialRun(false)}");

            // Wave capture: two channels, 200 samples
            var wt = AppService.WaveTarget;
            // Starts unset; the completion handler sets it, and WaitOne(10000) waits up to 10
            // seconds and returns false on timeout.
            var done = new ManualResetEvent(false);
            wt.OnWaveDataReadingComplete += () => done.Set();
            // Two 32-bit addresses are captured for 200 samples; msg carries the message of the
            // start call.
            var started = wt.BeginMonitor(1, new[] { new WaveAddress(0xFF000005, 32), new WaveAddress(0xFF000007, 32) }, null, 200, out var msg);
            var complete = done.WaitOne(10000);
            Console.WriteLine($"wave: start {started} {msg}, complete {complete}");
            // WaveData is keyed by the captured address; each entry's ReadAll hands out its
            // samples, of which the first six are printed.
            foreach (var pair in wt.WaveData)
            {
                pair.Value.ReadAll(out var values);
                Console.WriteLine($"  0x{pair.Key.Address:X8}: {values.Count} samples, first {string.Join(" ", values.Take(6))}");
            }
            Console.WriteLine($"  stop {wt.EndMonitor()}");

            // Alarms
            var at = AppService.AlarmTarget;
            at.ReadAlarms(axis);
            at.ReadHistoryAlarms(axis);
            // Alarm codes print as two-digit hex here; the lines after clearing print them with
            // default formatting.
            Console.WriteLine($"alarms: current [{string.Join(",", at.Alarms[axis].Select(p => p.ToString("X2")))}], history [{string.Join(",", at.HistoryAlarms[axis].Select(p => p.ToString("X2")))}]");
            Console.WriteLine($"  clear {at.ClearAlarms(axis)}, clear history {at.ClearHistoryAlarms(axis)}");
            // Both lists are read again after clearing to show what is left.
            at.ReadAlarms(axis);
            at.ReadHistoryAlarms(axis);
            Console.WriteLine($"  now current [{string.Join(",", at.Alarms[axis])}], history [{string.Join(",", at.HistoryAlarms[axis])}]");

            // Firmware: write a small image file, reset into boot, upgrade, reset back
            var file = Path.Combine(Path.GetTempPath(), "servo-example-firmware.hex");
            // 1000 bytes, byte n being the low 8 bits of 7n: n = 40 gives 280, stored as 24
            // (0x18).
            var image = Enumerable.Range(0, 1000).Select(n => (byte)(n * 7)).ToArray();
            // Written as hex text, two ASCII characters per byte, so the file holds 2000
            // characters; FileData reads those characters, not the 1000 raw bytes the later print
            // counts.
            File.WriteAllText(file, string.Concat(image.Select(b => b.ToString("X2"))), Encoding.ASCII);
            var firmware = new Firmware { Code = 1, Description = "DSP", FrameLength = 192, FileName = file, FileData = File.ReadAllBytes(file) };
            var ft = AppService.FirmwareTarget;
            // Only the final Success or Failed events are printed; every other status is passed
            // over.
            ft.FirmwareUpgrading += (s, e) => { if (e.Status == UpgradeStatus.Success || e.Status == UpgradeStatus.Failed) Console.WriteLine($"  progress: {e.Status} {e.Progress:0}% {e.Message}"); };
            // Resets into boot before upgrading; driver.Mode is printed after the reset.
            Console.WriteLine($"firmware: reset into boot {ft.ResetSoftware(true)}, mode {driver.Mode}");
            Console.WriteLine($"  upgrade {file} ({image.Length} bytes): {ft.Upgrade(firmware)}");
            // The reset back comes before the DSP version is printed.
            Console.WriteLine($"  reset to normal {ft.ResetSoftware(false)}, mode {driver.Mode}, DSP {driver.DspVersion}");

            // Bench power supply (Modbus RTU)
            var psu = new PowerSupplyChannel(psuPort);
            // The limits are set first, then the output is switched on, in that order within the
            // string.
            Console.WriteLine($"power supply: set 24.0 V / 2.5 A {psu.SetVoltageAndCurrent(24.0, 2.5)}, output on {psu.OperatePowerSwitch(true)}");
            // On a failed read only the failure text is printed and the out values are not used.
            Console.WriteLine(psu.ReadSetVoltageAndCurrent(out var volts, out var amps) ? $"  read back {volts} V, {amps} A" : "  read failed");
            Console.WriteLine($"  output off {psu.OperatePowerSwitch(false)}");

            // Releases what Initialize set up before the program exits with 0.
            AppService.Clear();
            return 0;
        }

        /// <summary>The EtherCAT layer: drive trees over the master stand-in, and the Channel and the object-dictionary target over a slave's mailbox to ServoSim's drive.</summary>
        static void EtherCAT()
        {
            // A simulated drive tree from the model: its axes and groups list their SDOs; Push needs no bus
            var sim = new AdapterNode();
            // The tree is built from the model found by name, with no adapter behind it.
            sim.Nodes.Add(new SlaveNode(DriveConfig.GetDriveModel("WSDA2R82ECSB")));
            // Each axis node lists its groups with every SDO's address and EEP value, then pushes
            // its first group.
            foreach (var axisNode in sim.Nodes[0].Nodes)
                Console.WriteLine($"simulated tree: {sim.Nodes[0]} {axisNode}: {string.Join("; ", axisNode.Nodes.Select(g => $"{g} [{string.Join(", ", g.SdoInfos.Select(p => $"{p.Address}={p.EEPValue}"))}]"))}; push {axisNode.Nodes[0]}: {axisNode.Nodes[0].Push()}");

            // A live tree: two slaves on an adapter, their dictionaries holding the model's objects at their defaults
            var slaves = new[] { new EC_Slave { Name = "WSDA_EC" }, new EC_Slave { Name = "WSDA_EC" } };
            // An adapter on eth0 holding both slaves; the tree's SdoInfos spans the two of them.
            var live = new AdapterNode(new EC_Adapter("eth0", slaves));
            // Every SDO object of every slave starts at its default, stored as the four bytes of
            // an Int32.
            foreach (var p in live.SdoInfos) p.Slave.Objects[(p.ECIndex, p.ECSubIndex)] = BitConverter.GetBytes(Convert.ToInt32(p.DEFValue));
            // Slave 2's gain is made to differ (600), so the pull below gives the two slaves
            // different values.
            slaves[1].Objects[(0x3001, 1)] = BitConverter.GetBytes(600);
            // The 0x3001:1 entries of the tree; gains[0] and gains[1] are printed and changed
            // below.
            var gains = live.SdoInfos.Where(p => p.ECIndex == 0x3001 && p.ECSubIndex == 1).ToArray();
            Console.WriteLine($"live tree: init {live.Init()} ({string.Join(", ", live.Nodes)}), pull {live.Pull()}: {gains[0].Address} = {gains[0].EEPValue}, {gains[1].EEPValue}");
            gains[0].EEPValue = 500;
            gains[1].EEPValue = 650;
            // The values the slaves hold after Push, decoded from their four bytes.
            Console.WriteLine($"  push 500, 650: {live.Push()}, slaves hold {string.Join(", ", slaves.Select(s => BitConverter.ToInt32(s.Objects[(0x3001, 1)], 0)))}");
            slaves[1].ReadOnly.Add((0x1010, 1));
            Console.WriteLine($"  push with slave 2 refusing to store its parameters (0x1010): {live.Push()}");

            // The Channel's frames through a slave's mailbox to a simulated drive
            var drive = new ServoDrive { Model = "WSDA2R82ECSB" };
            // The slave's Drive delegate is the simulated drive's Exchange, so mailbox frames
            // reach that drive with no bus.
            var channel = new EtherCATTransmitter(new EC_Slave { Name = "WSDA_EC", Drive = drive.Exchange }).GetChannel();
            var info = channel.GetDeviceInfo();
            Console.WriteLine($"EtherCAT channel: {channel.GetType().Name}, drive {info.OriginalModel} DSP {info.DSPVersion}, read Pr1.00 {channel.ReadParameterEEPValue(0, 1, 0, out var gain)} = {gain}");

            // The object-dictionary target through the Communicator on that drive
            drive.Objects[(0x6060, 0)] = 7;
            drive.Objects[(0x6081, 0)] = 120000;
            // AppService is set up on this drive's info for the object-dictionary target and
            // cleared again at the end of this method.
            AppService.Initialize(info);
            var ot = AppService.Target<ObjectParamTarget>();
            var objects = ot.EffectiveParameters;
            Console.WriteLine($"object dictionary: read {ot.ReadEEPValues(objects, ExecuteMode.Sync, true)}: {string.Join(", ", objects.Select(p => $"{p.Index:X4}h {p.Names?.FirstOrDefault()} = {p.EEPValue}"))}");
            // The print after writing reads back 0x6060:0 and 0x6081:0 from the drive.
            objects[0].EEPValue = 3;
            objects[1].EEPValue = 5000;
            Console.WriteLine($"  write 3, 5000: {ot.WriteMultipleParams(objects, ExecuteMode.Sync)}, drive holds {drive.Objects[(0x6060, 0)]}, {drive.Objects[(0x6081, 0)]}");
            AppService.Clear();
        }
    }
}
