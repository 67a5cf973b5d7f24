/*
 * Runs the library's targets end to end against a simulated servo drive, which builds its
 * parameters and objects from the parameter database's SQL. For each test, the constructor links a
 * fresh drive through SimLink. It reads the drive's DeviceInfo, initializes the static AppService
 * with it, connects, and waits for the initial parameter read to finish. Dispose clears AppService
 * again. Because AppService is static, the class belongs to the "Servo commands" collection, and
 * xUnit runs a collection's tests one at a time. Each test either acts through a target and then
 * inspects the drive's own state, or sets that state first and checks what the target reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Servo;
using ServoSim;
using Xunit;

namespace Bravevia.IMotion.Tests.Channel
{
    /// <summary>
    /// The library's jobs through AppService, Driver, Communicator and Channel against the drive stand-in.
    /// </summary>
    [Collection("Servo commands")]
    public class ServoJobTests : IDisposable
    {
        /// <summary>
        /// Every target call and parameter filter in these tests uses axis 0.
        /// </summary>
        private const byte Axis = 0;
        /// <summary>The parameter database's SQL, which the simulated drives read their parameters and objects from.</summary>
        internal static readonly string CatalogSql = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../Bravevia.IMotion.Config/data/iMotion(zh-CN).sql"));
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own drive. The tests
        /// then change the drive's parameters, position and alarms directly.
        /// </summary>
        private readonly ServoDrive drive = new ServoDrive(CatalogSql);
        private readonly DeviceInfo info;

        public ServoJobTests()
        {
            // The link passes what the channel writes to the drive's Input, and hands its own
            // receive callback to the drive as Output.
            var link = new SimLink(drive.Input, output => drive.Output = output);
            // The identity is read over the new channel before AppService exists, because
            // Initialize needs it.
            info = link.GetChannel().GetDeviceInfo();
            AppService.Initialize(info);
            Assert.True(AppService.Driver.Connect());
            // Connecting queues a read of every parameter; let it land so it cannot overwrite what a test reads later.
            Assert.True(SpinWait.SpinUntil(() => AppService.ParameterTarget.EffectiveParameters.All(p => p.ReadedState == ParameterReadedStatus.AllReaded), 10000));
        }

        /// <summary>
        /// Clearing AppService after each test keeps one test's targets and background reads away
        /// from the next test's drive.
        /// </summary>
        public void Dispose() => AppService.Clear();

        [Fact]
        public void DeviceInfoIdentifiesTheDrive()
        {
            // The original model has no hyphen; DisplayedModel inserts one after the series code,
            // so CDA042 becomes CDA-042.
            Assert.Equal("CDA042", info.OriginalModel);
            Assert.Equal("2024120001", info.SeriesNo);
            Assert.Equal("1.23.4", info.DSPVersion);
            Assert.Equal(false, info.IsBoot);
            Assert.Equal(3, info.RegisterCount);
            Assert.Equal("CDA-042", AppService.Driver.DisplayedModel);
        }

        [Fact]
        public void ParametersAreReadWrittenSavedAndReset()
        {
            var pt = AppService.ParameterTarget;
            var prs = pt.EffectiveParameters.Where(p => p.Axis == Axis).ToArray();
            // The drive's EEP copy of parameter (1, 1) is changed directly, so the read below must
            // fetch 275 from the drive.
            drive.Parameters[(1, 1)].Eep = 275;
            Assert.True(pt.ReadEEPValues(prs, ExecuteMode.Sync, true));
            Assert.True(pt.ReadInfoValues(prs, ExecuteMode.Sync));
            var speedGain = pt.GetParameter(Axis, 1, 1);
            Assert.Equal("275", speedGain.EEPValue.ToString());
            Assert.Equal("32767", speedGain.Max.ToString());

            var gain = pt.GetParameter(Axis, 1, 0);
            // WriteSync changes only the drive's RAM copy. The EEP copy changes through Save,
            // which writes the EEPValue set on the next lines.
            gain.WriteSync(600);
            Assert.Equal(600, drive.Parameters[(1, 0)].Ram);
            gain.EEPValue = 650;
            Assert.True(pt.Save(Axis, ExecuteMode.Sync));
            Assert.Equal(650, drive.Parameters[(1, 0)].Eep);

            // After the rollback, the drive reports code 0 and its EEP copy of (1, 0) holds 480,
            // not the 650 just saved. ReadEEPValueSync then brings 480 back into the parameter.
            Assert.True(pt.RollBackParam(Axis, ExecuteMode.Sync, out var code));
            Assert.Equal(0, code);
            Assert.Equal(480, drive.Parameters[(1, 0)].Eep);
            Assert.Equal("480", gain.ReadEEPValueSync().ToString());
            // a parameter the drive does not hold: the write is refused
            Assert.False(AppService.Driver.Communicator.WriteParametersValue(new[] { new ParameterInfo { Axis = Axis, Index = 250, SubIndex = 250, EEPValue = 1 } }, ExecuteMode.Sync));
        }

        [Fact]
        public void TrialRunJogMovesTheAxisAndMonitorValuesFollow()
        {
            var tt = AppService.TrialRunTarget;
            // The steps run in the trial-run sequence: enable, set the jog speed to 300, turn the
            // servo on, then jog with true. Afterwards the drive's position, which CurPulse
            // mirrors, is above 0.
            Assert.True(tt.EnableTrialRun(true));
            Assert.True(tt.SetParameter(Axis, TrialRunUse.Motion, TrialParam.SpeedJog, 300));
            Assert.True(tt.TurnOnServo(Axis));
            Assert.True(tt.JogTrialRun(Axis, true));
            tt.ReadTrialRunState(Axis, ExecuteMode.Sync, out var state);
            Assert.Equal(1, state.Moving);
            Assert.Equal(drive.Position, state.CurPulse);
            Assert.True(state.CurPulse > 0);
            // Taken after the position check: its first use queues background reads, and each request advances the jogging axis.
            var bt = AppService.BaseTarget;
            Assert.True(tt.ReadServoStatus(Axis, ExecuteMode.Sync, out var status));
            Assert.Equal(0x83, status.Status);
            Assert.True(bt.ReadSpeed(Axis, ExecuteMode.Sync, out var speed));
            // The measured speed equals the jog speed set above.
            Assert.Equal(300, speed);
            Assert.True(bt.ReadDriverLVT(Axis, ExecuteMode.Sync, out var lvt));
            Assert.Equal(310.5, lvt.SupplyVoltage);

            // The shutdown runs in reverse order, and && stops at the first call that fails. Once
            // stopped, the measured speed reads 0.
            Assert.True(tt.StopTrialRun(Axis) && tt.TurnOffServo(Axis) && tt.EnableTrialRun(false));
            Assert.False(drive.ServoOn);
            Assert.True(bt.ReadSpeed(Axis, ExecuteMode.Sync, out speed));
            Assert.Equal(0, speed);
        }

        [Fact]
        public void WaveCaptureCollectsTheRequestedSamples()
        {
            var wt = AppService.WaveTarget;
            var done = new ManualResetEvent(false);
            // The handler is attached before BeginMonitor, so a completion cannot fire unobserved.
            wt.OnWaveDataReadingComplete += () => done.Set();
            // Two 32-bit wave addresses are requested with a count of 100, matching the 100
            // samples checked below; the out value is not used.
            Assert.True(wt.BeginMonitor(1, new[] { new WaveAddress(0xFF000005, 32), new WaveAddress(0xFF000007, 32) }, null, 100, out _));
            Assert.True(done.WaitOne(10000));
            // Each reply holds 30 samples a channel: every sample of both channels arrives, in order.
            foreach (var (address, channel) in new[] { (0xFF000005u, 0), (0xFF000007u, 1) })
            {
                Assert.True(wt.WaveData.Single(p => p.Key.Address == address).Value.ReadAll(out var values));
                // Both addresses carry a sine of amplitude 1000 with 64 samples a period, and the
                // second runs a quarter period ahead. For example, sample 16 is 1000 on the first
                // channel and round(1000·sin π) = 0 on the second.
                Assert.Equal(Enumerable.Range(0, 100).Select(n => Math.Round(1000 * Math.Sin(n * 2 * Math.PI / 64 + channel * Math.PI / 2))), values);
            }
            Assert.True(wt.EndMonitor());
            // EndMonitor also stops the capture on the drive's side.
            Assert.False(drive.WaveRunning);
        }

        [Fact]
        public void AlarmsAreReadAndCleared()
        {
            var at = AppService.AlarmTarget;
            Assert.True(at.ReadAlarms(Axis));
            Assert.True(at.ReadHistoryAlarms(Axis));
            // One alarm, 0x21, is active, and it is also one of the two history entries.
            Assert.Equal(new[] { 0x21 }, at.Alarms[Axis]);
            Assert.Equal("编码器通信异常", at.Config.GetAlarmInfo(AlarmType.Alarm, at.Alarms[Axis][0]).Name);
            Assert.Equal(new[] { 0x10, 0x21 }, at.HistoryAlarms[Axis]);
            var program = new System.Xml.XmlDocument();
            program.LoadXml("<Program/>");
            Assert.True(at.Export(program.DocumentElement));
            // Export writes alarm codes in decimal, so 0x21 appears as 33.
            Assert.Equal("33", program.SelectSingleNode("/Program/AlarmTarget/Axis[@Index='0']/Alarms").InnerText);
            Assert.True(at.ClearAlarms(Axis));
            Assert.True(at.ClearHistoryAlarms(Axis));
            // Both clears reach the drive: its active and history lists end up empty.
            Assert.Empty(drive.Alarms);
            Assert.Empty(drive.History);
        }

        [Fact]
        public void LoopMonitoredValuesAllTakeTheirTurn()
        {
            // ValueChanged may be raised off the test thread, hence a concurrent dictionary
            // counting reports per monitored type.
            var seen = new System.Collections.Concurrent.ConcurrentDictionary<MonitorConfig.Type2, int>();
            AppService.MonitorTarget.Management.ValueChanged += (axis, type, value) => seen.AddOrUpdate(type, 1, (t, n) => n + 1);
            var bt = AppService.BaseTarget;
            // Loop mode registers each read for repeated background polling rather than a single
            // answer, so the out values are ignored.
            Assert.True(bt.ReadSpeed(Axis, ExecuteMode.Loop, out _) && bt.ReadCmdPulse(Axis, ExecuteMode.Loop, out _));
            Assert.True(bt.ReadDriverLVT(Axis, ExecuteMode.Loop, out _) && bt.ReadTorque(Axis, ExecuteMode.Loop, out _));
            var monitored = new[] { MonitorConfig.Type2.Speed, MonitorConfig.Type2.InstructionPulse, MonitorConfig.Type2.SupplyVoltage, MonitorConfig.Type2.Torque };
            // Each of the four types must report at least three times within 10 s, which shows the
            // loop cycles through all of them. On failure, the message lists the counts seen.
            Assert.True(SpinWait.SpinUntil(() => monitored.All(t => seen.TryGetValue(t, out var n) && n >= 3), 10000), string.Join(", ", seen));
        }

        [Fact]
        public void PinsAreReadAndWritten()
        {
            var pins = AppService.PinTarget;   // starting it queues a read of the pins
            var physical = pins.PhysicalInfos[Axis];
            // The wait lasts until that read has given every physical pin a logical function with
            // a code above 0.
            Assert.True(SpinWait.SpinUntil(() => physical.All(p => p.LogicalInfo?.Code > 0), 5000));
            Assert.Equal(new[] { "SI1 SON", "SI2 ARST", "SO1 ALM" }, physical.Select(p => $"{p.Name} {p.LogicalInfo?.Token}"));
            Assert.Single(AppService.MonitorTarget.PinsIn);

            var so1 = physical.Single(p => p.Name == "SO1");
            // SO1 is remapped from ALM to the output function RDY and made low active.
            so1.LogicalInfo = pins.LogicalInfos[Axis].Single(p => p.Direction == Direction.Out && p.Token == "RDY");
            so1.EffectiveLevel = ConnectLogic.LOW_ACTIVE;
            Assert.True(pins.ValidatePinInfos(out _));
            pins.SubmitPinInfos(ExecuteMode.Sync);
            // The submitted mapping lands in the drive's EEP copy of parameter (4, 10).
            Assert.Equal(0x020202, drive.Parameters[(4, 10)].Eep);
            // Clearing the local mapping before refreshing proves that RDY comes back from the
            // drive.
            so1.LogicalInfo = null;
            pins.RefreshPinInfos(ExecuteMode.Sync);
            Assert.Equal("RDY", so1.LogicalInfo.Token);
            // This forces output 0 on; after the refresh, SO1 reads as enabled.
            Assert.True(pins.PortOutputForced(Axis, new[] { 0 }, true));
            pins.RefreshPinInfos(ExecuteMode.Sync);
            Assert.True(so1.Enabled);
            var monitor = AppService.MonitorTarget;   // the forced output and its function (RDY) in the monitor
            // The monitor's pin and function lists are checked only after UpdateMonitorItems.
            monitor.UpdateMonitorItems();
            Assert.True(monitor.PinsOut[Axis].Single(p => p.OriginalPin.Name == "SO1").Value);
            Assert.Equal(new[] { "RDY" }, monitor.FunctionOut[Axis].Where(p => p.Value).Select(p => p.Token));
        }

        [Fact]
        public void MotorModelIsWritten()
        {
            // The call writes a model string plus three numbers; only the model string is checked
            // on the drive.
            Assert.True(AppService.RegisterTarget.WriteMotorModel(Axis, "BMLA042A1K", 25, 12, 7, ExecuteMode.Sync));
            Assert.Equal("BMLA042A1K", drive.MotorModel);
        }

        [Fact]
        public void RegisterCodeIsAcceptedAndCounted()
        {
            Assert.True(AppService.RegisterTarget.WriteRegisterInfo("0123456789ABCDEF", out _));
            // The drive started with 3 registrations, as DeviceInfo showed. One accepted code
            // raises that to 4, and the Driver reports the same count.
            Assert.Equal(4, drive.RegisterCount);
            Assert.Equal(4, AppService.Driver.RegisterCount);
        }

        [Fact]
        public void ValuesAreWrittenAndReadByAddress()
        {
            var pt = AppService.ParameterTarget;
            // The same address 0x100 holds separate values under first argument 0 and 1, and -5
            // comes back signed.
            Assert.True(pt.WriteToAddress(0, 0x100, 1234) && pt.WriteToAddress(1, 0x100, -5));
            Assert.True(pt.ReadFromAddress(0, 0x100, out var first));
            Assert.True(pt.ReadFromAddress(1, 0x100, out var second));
            Assert.Equal((1234, -5), (first, second));
        }

        [Fact]
        public void FftShowsTheSimulatedOscillation()
        {
            var ft = AppService.FFTTarget;
            Assert.True(ft.BeginReadFFTData(Axis));
            // The stream fills to DATALENGTH values of 4 bytes each; waiting for that exact length
            // means the whole spectrum has arrived.
            Assert.True(SpinWait.SpinUntil(() => ft.FFTDataStreams[Axis].Length == 4 * FFTAnalysisTarget.DATALENGTH, 10000));
            // Bin k is the 32-bit integer at byte offset 4·k of a copy of the stream.
            var bins = Enumerable.Range(0, FFTAnalysisTarget.DATALENGTH).Select(k => BitConverter.ToInt32(ft.FFTDataStreams[Axis].ToArray(), 4 * k)).ToArray();
            // The last bin gives the spacing: 3992.1875 / 511 = 7.8125 Hz. So 125 Hz falls on bin
            // 16, holding the oscillation's 1000, and 250 Hz on bin 32, which is empty. Precision
            // 0 compares rounded values.
            Assert.Equal(1000, ft.GetValueFromFreq(bins, 125), 0);   // 64 samples a period at 8 kHz
            Assert.Equal(0, ft.GetValueFromFreq(bins, 250), 0);
            Assert.Equal(bins[511], ft.GetValueFromFreq(bins, 3992.1875), 0);   // the last bin
        }

        [Fact]
        public void GainValuesAreReadAndFrictionIsCompensated()
        {
            var gt = AppService.GainTarget;
            // RefreshBuildInParams fills GainInnerParams for the axis from the drive.
            gt.RefreshBuildInParams(Axis, ExecuteMode.Sync);
            Assert.Equal("11", gt.GainInnerParams[Axis].PrRigidity.EEPValue.ToString());
            // Setting the drive's RAM copy of (0, 4) shows that the estimate is read live from
            // RAM.
            drive.Parameters[(0, 4)].Ram = 321;
            Assert.True(gt.RefreshEstimationParameters(Axis, ExecuteMode.Sync));
            Assert.Equal("321", gt.EstimateParameters.Single().EstimateValue);
            Assert.True(gt.ReadVibFrequency(Axis, ExecuteMode.Sync, out var hz));
            // This is the same 125 Hz that the FFT test finds in the spectrum.
            Assert.Equal(125, hz);

            // .Result blocks until learning ends; on failure, learned is false and message says
            // why.
            var (learned, message) = gt.StartRubCompensate(Axis, 0).Result;
            Assert.True(learned, message);
            Assert.True(gt.SendRubParameters(Axis, out message), message);
            // After sending, the five learned values match, in order, the drive's RAM copies of
            // (0, 4) and (6, 7) through (6, 10).
            Assert.Equal(gt.RubCompensateParameters.Select(p => p.EEPValue.ToString()), new[] { (0, 4), (6, 7), (6, 8), (6, 9), (6, 10) }.Select(k => drive.Parameters[k].Ram.ToString()));
            Assert.Equal(new[] { 4, 1065 }, new[] { drive.Parameters[(6, 8)].Ram, drive.Parameters[(6, 10)].Ram });   // the friction the drive simulates (20 + 0.05 x speed), learned and sent
            Assert.Equal(new short[] { 120, 270, 130, 25 }, gt.RubCompensateParams[Axis]);   // the motor data it learned with
        }

        [Fact]
        public void MotorFunctionsRun()
        {
            var mt = AppService.MotorTarget;
            // The position has bits from 23 upward set above a low part of 1000. ResetEncoder
            // keeps only that low part, and ZeroingEncoder then clears it to 0.
            drive.Position = 3 << 23 | 1000;
            Assert.True(mt.ResetEncoder(Axis));
            Assert.Equal(1000, drive.Position);
            Assert.True(mt.ZeroingEncoder(Axis));
            Assert.Equal(0, drive.Position);
            // The four functions run one after another. Each must report Success within 10 s
            // before Stop, and a failure names the function.
            foreach (var func in new MotorFunc[] { new MotorAutoSettingFunc(), new MotorPolarPosFunc(), new MotorStudyFunc(), new InstSincalibFunc() })
            {
                Assert.Equal(MotorFuncPrepareStatus.Success, func.Start(Axis));
                Assert.True(SpinWait.SpinUntil(() => func.Monitor(Axis) == MotorFuncExecuteStatus.Success, 10000), func.Name);
                Assert.True(func.Stop(Axis));
            }
        }

        [Fact]
        public void FirmwareIsUpgradedInBootMode()
        {
            var ft = AppService.FirmwareTarget;
            var image = Enumerable.Range(0, 600).Select(n => (byte)n).ToArray();
            // FileData holds the image as hex text, two ASCII characters per byte, and the drive
            // counts 600 decoded bytes.
            var firmware = new Firmware { Code = 1, FrameLength = 192, FileData = Encoding.ASCII.GetBytes(string.Concat(image.Select(b => b.ToString("X2")))) };
            Assert.False(ft.Upgrade(firmware));   // not in boot mode
            // Restarting into boot mode shows up both on the drive and in the Driver's mode flags.
            Assert.True(ft.ResetSoftware(true));
            Assert.True(drive.Boot);
            Assert.True(AppService.Driver.Mode.HasFlag(DriverMode.Boot));
            Assert.True(ft.Upgrade(firmware));
            Assert.Equal(600, drive.FirmwareBytes);
            Assert.Equal(5, drive.FirmwareFrames);   // 16 + 3 x 192 + 8
            // ResetSoftware(false) brings the drive back out of boot mode.
            Assert.True(ft.ResetSoftware(false));
            Assert.False(drive.Boot);
        }
    }
}
