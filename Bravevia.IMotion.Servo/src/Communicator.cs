/*
 * Sends commands to a servo drive through an IChannel and pushes the answers into the driver and
 * the AppService view targets. Each API method wraps its arguments in a Command and calls
 * EnqueueCommandDown, which runs Sync commands at once and puts the rest on a boot or normal
 * queue. A download loop dequeues them, runs the CommuDown handler for the code under a one-slot
 * semaphore, and passes every command to the upload queue. An upload loop then runs the matching
 * CommuUp handler when Status is true. Both loops exist only between Start and Stop, which the
 * transmitter's StatusChanged event calls after Open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;
using ParameterInfo = Bravevia.IMotion.Data.ParameterInfo;
namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// Each public API method builds a command for a CmdCode. A private handler marked CommuDown
    /// performs the channel call and fills Status and Result. A handler marked CommuUp then applies
    /// the outcome to the driver or to an AppService target. The two handlers are found by
    /// reflection, never called by name.
    /// </summary>
    public class Communicator : ICommunicator
    {
        /// <summary>
        /// Assigned with an as cast, so it holds null when the device is not a Driver. The queued
        /// path of EnqueueCommandDown, LoopDown and many handlers read driver.Mode or call its
        /// Update methods, so those paths need a real Driver here.
        /// </summary>
        private Driver driver;
        public IChannel Channel { get; private set; }
        public ITransmitter Transmitter { get; private set; }
        public bool IsOpen { get => Transmitter.IsOpen; }
        /// <summary>
        /// The key pairs a CmdCode with a direction flag. True selects the handler that talks to
        /// the drive and false selects the one that applies the result. A code with no entry for a
        /// direction is skipped silently by the matching executor. If two methods carried the same
        /// code and direction, the one reflected later would overwrite the earlier.
        /// </summary>
        public readonly Dictionary<(CmdCode cmdCode, bool down), Action<Command>> CommandProcess = new Dictionary<(CmdCode cmdCode, bool down), Action<Command>>();
        /// <summary>
        /// The transmitter is checked for null before the channel is fetched from it, so a null
        /// argument throws ArgumentNullException and GetChannel is never reached. The driver field
        /// is still set first from the device.
        /// </summary>
        public Communicator(IDevice device, ITransmitter transmitter)
        {
            driver = device as Driver;
            Transmitter = transmitter ?? throw new ArgumentNullException(nameof(transmitter));
            Channel = transmitter.GetChannel();
            //扫描所有方法,建立CommandProcess
            foreach (var method in typeof(Communicator).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Only the first CommuDown attribute on a method is used. Methods without the
                // attribute are ignored, whatever their signature.
                var dCmd = method.GetCustomAttributes<CommuDownAttribute>().FirstOrDefault();
                if (dCmd != null)
                {
                    // CreateDelegate binds the method, private or public, to this instance. It
                    // throws if the signature is not void taking one Command, so every marked
                    // method must keep exactly that shape or construction fails.
                    CommandProcess[(dCmd.CmdCode, true)] = (Action<Command>)Delegate.CreateDelegate(typeof(Action<Command>), this, method);
                }
            }
            // The second pass registers the upload handlers under the false key. It reads the
            // nested CommuUpAttribute declared at the end of this class.
            foreach (var method in typeof(Communicator).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var uCmd = method.GetCustomAttributes<CommuUpAttribute>().FirstOrDefault();
                if (uCmd != null)
                {
                    CommandProcess[(uCmd.CmdCode, false)] = (Action<Command>)Delegate.CreateDelegate(typeof(Action<Command>), this, method);
                }
            }
        }
        /// <summary>
        /// Takes the channel as a separate argument instead of asking the transmitter for one, and
        /// does not check either argument for null. The handler registration that follows repeats
        /// the first constructor's two passes.
        /// </summary>
        public Communicator(IDevice device, IChannel channel, ITransmitter transmitter)
        {
            driver = device as Driver;
            Channel = channel;
            Transmitter = transmitter;
            //扫描所有方法,建立CommandProcess
            foreach (var method in typeof(Communicator).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var dCmd = method.GetCustomAttributes<CommuDownAttribute>().FirstOrDefault();
                if (dCmd != null)
                {
                    CommandProcess[(dCmd.CmdCode, true)] = (Action<Command>)Delegate.CreateDelegate(typeof(Action<Command>), this, method);
                }
            }
            foreach (var method in typeof(Communicator).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var uCmd = method.GetCustomAttributes<CommuUpAttribute>().FirstOrDefault();
                if (uCmd != null)
                {
                    CommandProcess[(uCmd.CmdCode, false)] = (Action<Command>)Delegate.CreateDelegate(typeof(Action<Command>), this, method);
                }
            }
        }          
        /// <summary>
        /// Detaching before attaching keeps exactly one subscription when Open is called
        /// repeatedly. Open does not call Start itself. The loops begin when the transmitter raises
        /// StatusChanged while reporting IsOpen.
        /// </summary>
        public bool Open()
        {
            Transmitter.StatusChanged -= Transmitter_ConnectedStatusChanged;
            Transmitter.StatusChanged += Transmitter_ConnectedStatusChanged;
            Transmitter.Open();
            return Transmitter.IsOpen;
        }
        /// <summary>
        /// The transmitter is closed before the handler is detached, so a StatusChanged raised
        /// during Close can still reach the handler and call Stop. The return value is true when
        /// the transmitter reports closed afterwards.
        /// </summary>
        public bool Close()
        {
            Transmitter.Close();
            Transmitter.StatusChanged -= Transmitter_ConnectedStatusChanged;
            return !Transmitter.IsOpen;
        }
        /// <summary>
        /// Reacts only when the sender is an ITransmitter. An open transmitter restarts both loops
        /// through Start and a closed one tears them down through Stop, so every reconnect begins
        /// with empty queues.
        /// </summary>
        private void Transmitter_ConnectedStatusChanged(object sender, EventArgs e)
        {
            if (sender is ITransmitter transmitter)
            {
                if (transmitter.IsOpen)
                    Start();
                else
                    Stop();
            }
        }
        #region MultiThread

        // 生成队列
        private SafeSortedUpQueue upCommands = new SafeSortedUpQueue() { Enabled = true };
        /// <summary>
        /// There are two download queues. While driver.Mode has the Boot flag, both
        /// EnqueueCommandDown and LoopDown use bootCommands, and otherwise normalCommands. Commands
        /// queued in one mode therefore wait until the mode returns. The upload queue is enabled
        /// when it is created, and these two only when Start runs.
        /// </summary>
        private SafeSortedDownQueue normalCommands = new SafeSortedDownQueue();
        private SafeSortedDownQueue bootCommands = new SafeSortedDownQueue();

        /// <summary>
        /// Each loop receives its own source as the work-item state. Start cancels the previous
        /// pair before creating new ones, and Stop cancels them and sets both fields to null.
        /// </summary>
        private CancellationTokenSource cts_down;
        private CancellationTokenSource cts_up;
        /// <summary>
        /// Clears all three queues, re-enables the download queues, cancels any running loops and
        /// queues fresh ones on the thread pool. Cancellation is checked only at the top of each
        /// loop pass, so an old loop may finish the command in hand after the new loops have
        /// started.
        /// </summary>
        public void Start()
        {
            //关闭旧的消息循环线程
            normalCommands.Clear();
            // The queues are emptied before the old sources are cancelled. Commands left from the
            // previous connection are therefore never sent after a reconnect.
            bootCommands.Clear();
            upCommands.Clear();
            normalCommands.Enabled = bootCommands.Enabled = true;

            // Without this cancellation the previous loops would keep polling the same queues next
            // to the new ones, and two threads would take commands from each queue.
            cts_down?.Cancel();
            cts_up?.Cancel();

            //重新启用下达与上传线程
            cts_up = new CancellationTokenSource();
            // Fresh sources are created for each start because a cancelled CancellationTokenSource
            // cannot be reset.
            cts_down = new CancellationTokenSource();
            // The source is passed as the work-item state. The loops cast it back, and a null
            // state would make them run without end.
            ThreadPool.QueueUserWorkItem(LoopUp, cts_up);
            ThreadPool.QueueUserWorkItem(LoopDown, cts_down);

            // MaxID is a static counter on Command. Resetting it here affects every command
            // created afterwards, including those from the new loops.
            Command.MaxID = 0;
        }
        /// <summary>
        /// Cancels both loops, calls Finalize on the last queued command when there is one, empties
        /// the queues and drops the tracked references. MaxID is reset as in Start.
        /// </summary>
        public void Stop()
        {
            // The loops keep their own reference to the source, so cancelling here still reaches
            // them after the fields are set to null.
            cts_down?.Cancel();
            cts_up?.Cancel();

            cts_down = cts_up = null;

            // Commands still inside the queues are discarded by Clear below without a Finalize
            // call. Only these two tracked references are finalized.
            lastEnqueuedCommand?.Finalize();
            executingCommand?.Finalize();
            normalCommands.Clear();
            bootCommands.Clear();
            normalCommands.Clear();
            bootCommands.Clear();
            upCommands.Clear();
            // Clearing both references stops a later Stop from finalizing the same commands again.
            lastEnqueuedCommand = executingCommand = null;

            Command.MaxID = 0;
        }
        /// <summary>
        /// Set on every queued enqueue and read only by Stop, so it always points at the newest
        /// non-Sync command.
        /// </summary>
        private Command lastEnqueuedCommand;
        private Command executingCommand;
        /// <summary>
        /// Returns false and does nothing when the command is null, the transmitter is a
        /// SimuTransmitter, or it is not open. Sync commands run down and up on the caller's
        /// thread. Every other mode is queued for the loops.
        /// </summary>
        public bool EnqueueCommandDown(Command command)
        {
            if (command != null && !(Transmitter is SimuTransmitter) && Transmitter.IsOpen)
            {
                if (command.ExecuteMode == ExecuteMode.Sync)
                {
                    // Sync commands skip the queues but still go through ExecuteCommandDown. They
                    // therefore take the same semaphore and cannot overlap a command the download
                    // loop is executing. The upload step follows straight away on this thread.
                    ExecuteCommandDown(command);
                    ExecuteCommandUp(command);
                    // The returned value is Status after both steps. A failed channel call returns
                    // false here even though no exception reaches the caller.
                    return command.Status;
                }
                else
                {
                    // The queue is chosen from the Boot flag at enqueue time, the same test
                    // LoopDown applies when dequeuing.
                    var commands = driver.Mode.HasFlag(DriverMode.Boot) ? bootCommands : normalCommands;
                    
                    // The command is recorded as the last enqueued one in the same expression,
                    // before it is queued.
                    commands.Enqueue(lastEnqueuedCommand = command);
                    // The checks short-circuit in order. A command whose IsUp is already true
                    // returns true at once, and so does one with no SyncEvent. Otherwise the
                    // caller blocks on WaitOne until the event is set and then returns Status. For
                    // example, a queued read with SyncEvent null returns true immediately, before
                    // the drive has answered.
                    return command.IsUp || command.SyncEvent ==null || ( command.SyncEvent.WaitOne() && command.Status);
                }
            }
            return false;
        }
        /// <summary>
        /// The try/finally assigns the out value even if EnqueueCommandDown throws.
        /// </summary>
        public bool EnqueueCommandDown<T>(Command command, out T result)
        {
            try
            {
                return EnqueueCommandDown(command);
            }
            finally
            {
                // The pattern match gives default(T) when Result is null or of another type. For a
                // queued command that is not awaited, Result is read before the download handler
                // has filled it, so the caller usually gets default.
                result = command.Result is T value ? value : default;
            }
        }
        #endregion
        #region CommuApi
        /// <summary>
        /// The tuple comes back through Result, which ReadDriverVersionDown fills.
        /// ReadDriverVersionUp also passes both versions to the driver.
        /// </summary>
        public bool ReadDriverVersion(ExecuteMode mode, out (DriverVersion driverVersion, BootVersion bootVersion) result)
        {
            var command = new Command(CmdCode.ReadDriverVersion, mode);
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// Upgrade progress does not come back through this command. The download handler posts
        /// separate UpdateFirmwareProgress commands straight onto the upload queue.
        /// </summary>
        public bool UpgradeFirmware(Firmware firmware, ExecuteMode mode)
        {
            var command = new Command(CmdCode.UpgradeFirmware, mode)
            {
                Data = firmware,
              
            };
            // When queued, this returns according to the SyncEvent rules in EnqueueCommandDown,
            // not when the upgrade completes.
            return EnqueueCommandDown(command);
        }
      
        /// <summary>
        /// The tuple order must match the cast in ResetSoftwareDown.
        /// </summary>
        public bool ResetSoftware(bool isBootMode, bool forceUpdate, int resetTime, ExecuteMode mode)
        {
             var command = new Command(CmdCode.ResetSoftware, mode)
            {
                Data = (isBootMode, forceUpdate, Math.Max(0, resetTime))
            };
            return EnqueueCommandDown(command);
        }


        /// <summary>
        /// Reads the drive model without an axis. The upload handler stores the result in the
        /// driver.
        /// </summary>
        public bool ReadDriverModel(ExecuteMode mode, out DriverModel result)
        {
            var command = new Command(CmdCode.ReadDriverModel, mode);
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// The axis travels in Command.Axis. ReadMotorModelUp uses it to store the result for that
        /// axis.
        /// </summary>
        public bool ReadMotorModel(byte axis, ExecuteMode mode, out MotorModel result)
        {
            var command = new Command(CmdCode.ReadMotorModel, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// Always synchronous, so both handlers have run when it returns. The model string is
        /// passed to the channel unchanged.
        /// </summary>
        public bool ReadRegisterInfo(string model, out RegisterInfo result)
        {
            var command = new Command(CmdCode.ReadRegisterInfo, ExecuteMode.Sync)
            {
                Data = model
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// Synchronous, with no upload handler registered for this code. The only effect is the
        /// channel call, and the return value is its status.
        /// </summary>
        public bool SetBaudRate(int baudrate)
        {
            var command = new Command(CmdCode.SetBaudRate, ExecuteMode.Sync)
            {
                Data = baudrate
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// No upload handler is registered for this code, so the message reaches the application
        /// only through the out value.
        /// </summary>
        public bool ReadPrintMessage(ExecuteMode mode, out string result)
        {
            var command = new Command(CmdCode.ReadPrintMessage, mode);
            return EnqueueCommandDown(command, out result);

        }




        /// <summary>
        /// The masks are alarm bit indices. WriteAlarmMasksDown packs them into a 32-byte bitmap,
        /// so valid indices run from 0 to 255.
        /// </summary>
        public bool WriteAlarmMasks(byte axis, IEnumerable<int> masks, ExecuteMode mode)
        {
            var command = new Command(CmdCode.WriteAlarmMasks, mode)
            {
                Axis = axis,
                Data = masks
            };
            return EnqueueCommandDown(command);
        }

        /// <summary>
        /// The returned array also reaches AlarmTarget.InitAlarmMasks through the upload handler.
        /// </summary>
        public bool ReadAlarmMasks(byte axis, ExecuteMode mode, out int[] result)
        {
            var command = new Command(CmdCode.ReadAlarmMasks, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// On success, the upload handler stores the MotorSn that was sent, not a value read back
        /// from the drive.
        /// </summary>
        public bool WriteMotorModel(byte axis, MotorSn motorSn, ExecuteMode mode)
        {
            var command = new Command(CmdCode.WriteMotorModel, mode)
            {
                Axis = axis,
                Data = motorSn
            };
            return EnqueueCommandDown(command);
        }        
        /// <summary>
        /// The out value is the state code from the channel cast to int. The driver's series number
        /// is updated with the DriverSn that was sent.
        /// </summary>
        public bool WriteDriverModel(DriverSn driverSn, ExecuteMode mode, out int result)
        {
            var command = new Command(CmdCode.WriteDriverModel, mode)
            {
                Data = driverSn
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// Synchronous. The download handler may retry for up to 30 seconds, so this call can block
        /// that long. The out value is whatever the last channel write returned.
        /// </summary>
        public bool WriteRegisterInfo(string regCode, out object result)
        {
            var command = new Command(CmdCode.WriteRegisterInfo, ExecuteMode.Sync)
            {
                Data = regCode
            };
            return EnqueueCommandDown(command, out result);
        }


        /// <summary>
        /// The same alarm array goes to both AlarmTarget and the monitor table in the upload step.
        /// </summary>
        public bool ReadAlarms(byte axis, ExecuteMode mode, out int[] result)
        {
            var command = new Command(CmdCode.ReadAlarms, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// No upload handler is registered, so clearing has no effect on the views until the alarms
        /// are read again.
        /// </summary>
        public bool ClearAlarms(byte axis, ExecuteMode mode)
        {
            var command = new Command(CmdCode.ClearAlarms, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// History alarms go only to AlarmTarget and not to the monitor table.
        /// </summary>
        public bool ReadHistoryAlarms(byte axis, ExecuteMode mode, out int[] result)
        {
            var command = new Command(CmdCode.ReadHistoryAlarms, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// Like ClearAlarms, this has no upload handler, so the views keep the old history until it
        /// is read again.
        /// </summary>
        public bool ClearHistoryAlarms(byte axis, ExecuteMode mode)
        {
            var command = new Command(CmdCode.ClearHistoryAlarms, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command);
        }

        /// <summary>
        /// The status is stored per axis in TrialRunTarget.ServoStatus.
        /// </summary>
        public bool ReadServoStatus(byte axis, ExecuteMode mode, out ServoStatus result)
        {
            var command = new Command(CmdCode.ReadServoStatus, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// The value is stored in the monitor table under InstructionPulse for the axis.
        /// </summary>
        public bool ReadCmdPulse(byte axis, ExecuteMode mode, out int result)
        {
            var command = new Command(CmdCode.ReadCmdPulse, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);

        }
        /// <summary>
        /// The value is stored in the monitor table under FeedbackPulse.
        /// </summary>
        public bool ReadFeedbackPulseCounter(byte axis, ExecuteMode mode, out int result)
        {
            var command = new Command(CmdCode.ReadFeedbackPulseCounter, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);

        }
        /// <summary>
        /// One read fills four monitor entries: load rate, regenerative load rate, supply voltage
        /// and drive temperature.
        /// </summary>
        public bool ReadDriverLVT(byte axis, ExecuteMode mode, out DriverLVT result)
        {
            var command = new Command(CmdCode.ReadDriverLVT, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);

        }
        /// <summary>
        /// The speed is a short, and ReadSpeedUp unboxes Result as a short, so the channel must
        /// supply exactly that type.
        /// </summary>
        public bool ReadSpeed(byte axis, ExecuteMode mode, out short result)
        {
            var command = new Command(CmdCode.ReadSpeed, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);

        }
        /// <summary>
        /// Torque is unboxed as a short in ReadTorqueUp, just like speed.
        /// </summary>
        public bool ReadTorque(byte axis, ExecuteMode mode, out short result)
        {
            var command = new Command(CmdCode.ReadTorque, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);

        }
        /// <summary>
        /// One read fills both position offset entries in the monitor table.
        /// </summary>
        public bool ReadDeviation(byte axis, ExecuteMode mode, out DriverDeviation result)
        {
            var command = new Command(CmdCode.ReadDeviation, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);
        }





        /// <summary>
        /// One PortInfo updates the physical pins, the logical pins, the pin values and the input
        /// function states.
        /// </summary>
        public bool ReadInPort(byte axis, ExecuteMode mode, out PortInfo result)
        {
            var command = new Command(CmdCode.ReadInPort, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// The mirror of ReadInPort for pins and functions whose direction is Out.
        /// </summary>
        public bool ReadOutPort(byte axis, ExecuteMode mode, out PortInfo result)
        {
            var command = new Command(CmdCode.ReadOutPort, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// Builds a 16-bit mask with one bit per port. For example, ports 0, 2 and 3 give 1 + 4 + 8
        /// = 13. The int is cast to short unchecked, so port 15 sets the sign bit and ports 16 and
        /// above give bits that the cast drops.
        /// </summary>
        public bool PortOutputForced(byte axis, bool enabled, IEnumerable<int> ports)
        {
            short value = 0;
            foreach (var port in ports)
            {
                value |= (short)(1 << port);
            }
            // Always synchronous. Data holds the mask first and the flag second.
            // PortForceOutputDown reads them by position and passes the flag before the mask.
            var command = new Command(CmdCode.PortForceOutput, ExecuteMode.Sync)
            {
                Axis = axis,
                Data = new object[] { value, enabled }
            };
            return EnqueueCommandDown(command);
        }

        /// <summary>
        /// The warnings are taken from the StatusInputOutput result and stored in both AlarmTarget
        /// and the monitor table.
        /// </summary>
        public bool ReadWarnings(byte axis, ExecuteMode mode, out StatusInputOutput result)
        {
            var command = new Command(CmdCode.ReadWarnings, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// Two analog input voltages are stored as separate monitor entries.
        /// </summary>
        public bool ReadAnalogInputVoltage(byte axis, ExecuteMode mode, out AnalogInputVoltage result)
        {
            var command = new Command(CmdCode.ReadAnalogInputVoltage, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);

        }
        /// <summary>
        /// The whole ExternalGrating object is stored as a single monitor value.
        /// </summary>
        public bool ReadExternalGrating(byte axis, ExecuteMode mode, out ExternalGrating result)
        {
            var command = new Command(CmdCode.ReadExternalGrating, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);

        }
        /// <summary>
        /// Splits into lap, multi-turn and status entries in the monitor table.
        /// </summary>
        public bool ReadAbsoluteEncoder(byte axis, ExecuteMode mode, out AbsoluteEncoder result)
        {
            var command = new Command(CmdCode.ReadAbsoluteEncoder, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// Fills motor temperature, current angle, single-turn data and sign state from one read.
        /// </summary>
        public bool ReadInnerMonitorDataDS(byte axis, ExecuteMode mode, out InnerDataDS result)
        {
            var command = new Command(CmdCode.ReadInnerMonitorDataDS, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);

        }

        /// <summary>
        /// No upload handler is registered for this code, so the address reaches the caller only
        /// through the out value.
        /// </summary>
        public bool ReadAxisAddress(byte axis, ExecuteMode mode, out AxisAddress result)
        {
            var command = new Command(CmdCode.ReadAxisAddress, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);
        }

        /// <summary>
        /// No upload handler is registered for this code, so nothing in the views changes after a
        /// write.
        /// </summary>
        public bool WriteAxisAddress(byte axis, uint address, ExecuteMode mode)
        {
            var command = new Command(CmdCode.WriteAxisAddress, mode)
            {
                Axis = axis,
                Data=address
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// Takes no axis argument. With no upload handler registered, the configuration is returned
        /// only through the out value.
        /// </summary>
        public bool ReadGantryConfig(ExecuteMode mode, out GantryConfig result)
        {
            var command = new Command(CmdCode.ReadGantryConfig, mode);
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// Sends the whole GantryConfig in one write. No upload step follows.
        /// </summary>
        public bool WriteGantryConfig(GantryConfig gantry, ExecuteMode mode)
        {
            var command = new Command(CmdCode.WriteGantryConfig, mode)
            {
                Data = gantry
            };
            return EnqueueCommandDown(command);
        }

        /// <summary>
        /// The result is stored per axis in WaveTarget.BaseValue.
        /// </summary>
        public bool ReadBaseValue(byte axis, ExecuteMode mode, out BaseValue result)
        {
            var command = new Command(CmdCode.ReadBaseValue, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// The name is returned through the out value and also stored in BaseTarget.AxisNames.
        /// </summary>
        public bool ReadAxisName(byte axis, ExecuteMode mode, out string name)
        {
            var command = new Command(CmdCode.ReadAxisName, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out name);
        }
        /// <summary>
        /// The upload handler copies the name that was sent into AxisNames, and only after the
        /// write succeeded, because failed commands skip the upload step.
        /// </summary>
        public bool WriteAxisName(byte axis, string name, ExecuteMode mode)
        {
            var command = new Command(CmdCode.WriteAxisName, mode)
            {
                Axis = axis,
                Data = name
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// The axis comes from the ParameterInfo rather than from Command.Axis. The download
        /// handler writes the outcome into the element's Status.
        /// </summary>
        public bool WriteTrialRunParamValue(ParameterInfo element, ExecuteMode mode)
        {
            var command = new Command(CmdCode.WriteTrialRunParameterValue, mode)
            {
                Data = element,
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// The upload step copies the moving flag and the upper, lower and current pulse positions
        /// into TrialRunTarget.
        /// </summary>
        public bool ReadTrialRunState(byte axis, ExecuteMode mode, out TrialRunState result)
        {
            var command = new Command(CmdCode.ReadTrialRunState, mode)
            {
                Axis = axis,
            };
            return EnqueueCommandDown(command, out result);

        }
        /// <summary>
        /// The TrialCmd enum is sent as a byte. No upload handler is registered for this code.
        /// </summary>
        public bool TrialRunning(byte axis, TrialCmd motion, ExecuteMode mode)
        {
            var command = new Command(CmdCode.TrialRunOperate, mode)
            {
                Axis = axis,
                Data = motion
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// The flag is not tied to an axis, and no upload step follows.
        /// </summary>
        public bool EnableTrialRun(bool enabled, ExecuteMode mode)
        {
            var command = new Command(CmdCode.SetTrialRunFormState, mode)
            {
                Data = enabled
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// The axis is taken from the parameter. The upload handler casts Data to
        /// GainEstimateParameter, so the argument must be of that type for the upload step to
        /// succeed.
        /// </summary>
        public bool ReadGainEstimateParameter(Parameter parameter, ExecuteMode mode, out int result)
        {
            var command = new Command(CmdCode.ReadGainEstimateParameter, mode)
            {
                Axis = parameter.Axis,
                Data = parameter
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// The frequency is stored per axis in GainTarget.GainVibFrequencys.
        /// </summary>
        public bool ReadGainVibFrequency(byte axis, ExecuteMode mode, out int result)
        {
            var command = new Command(CmdCode.ReadGainVibFrequency, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// Uses a LoopReadCommand with TargetNum 512 and Score 40. Each download pass reads from
        /// offset PickNum and adds one chunk to Results. The upload handler joins all the chunks in
        /// order.
        /// </summary>
        public bool ReadFFTData(byte axis, byte type, ExecuteMode mode, out int[] result)
        {
            var AllNumber = 512;
            var command = new LoopReadCommand(CmdCode.ReadFFTData, mode)
            {
                Axis = axis,
                TargetNum = AllNumber,
                Data = type,
                Score = 40,
            };
            return EnqueueCommandDown(command, out result);
        }


        /// <summary>
        /// The operate byte is forwarded unchanged. No upload handler is registered for this code.
        /// </summary>
        public bool RubCompensateOperate(byte axis, byte operate, ExecuteMode mode)
        {
            var command = new Command(CmdCode.RubCompensateOperate, mode)
            {
                Axis = axis,
                Data = operate
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// The download handler always reports success and stores the channel's answer in Result.
        /// The upload step therefore always runs.
        /// </summary>
        public bool RubCompensateWaveData(byte axis, byte operate, ExecuteMode mode)
        {
            var command = new Command(CmdCode.RubCompensateWaveData, mode)
            {
                Axis = axis,
                Data = operate
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// RubCompensateParamUp keeps the four values in GainTarget.RubCompensateParams as a List of
        /// short.
        /// </summary>
        public bool RubCompensateParam(byte axis, ExecuteMode mode, out GainRubCompensateInfo result)
        {
            var command = new Command(CmdCode.RubCompensateParam, mode)
            {
                Axis = axis,
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// A LoopReadCommand with TargetNum 2048. Each pass reads from offset PickNum, and the
        /// chunks build up in Results.
        /// </summary>
        public bool ReadMechanicalAnalysisDataDown(byte axis, ExecuteMode mode, out byte[] result)
        {
            var AllNumber = 2048;
            var command = new LoopReadCommand(CmdCode.ReadMechanicalAnalysisData, mode)
            {
                Axis = axis,
                TargetNum = AllNumber,
                Score = 40,
            };
            return EnqueueCommandDown(command, out result);
        }


        /// <summary>
        /// Synchronous. There is no upload handler, so only the channel status comes back.
        /// </summary>
        public bool ResetEncoder(byte axis)
        {
            var command = new Command(CmdCode.ResetEncoder, ExecuteMode.Sync)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// Synchronous. The channel's out value is not stored in Result, so only Status reaches the
        /// caller.
        /// </summary>
        public bool ZeroingEncoder(byte axis) {
            var command = new Command(CmdCode.ZeroingEncoder, ExecuteMode.Sync)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command);
        }

        /// <summary>
        /// Synchronous. The procedure byte selects the step, and the step's result comes back
        /// through the out value.
        /// </summary>
        public bool MotorAutoSetting(byte axis, byte procedure, out MotorAutoSettingResult result)
        {
            var command = new Command(CmdCode.MotorAutoSetting, ExecuteMode.Sync)
            {
                Axis = axis,
                Data = procedure
            };
            return EnqueueCommandDown(command, out result);
        }

        /// <summary>
        /// Same pattern as MotorAutoSetting: synchronous, a procedure byte in and a typed result
        /// out.
        /// </summary>
        public bool MotorPolarPos(byte axis, byte procedure, out MotorPolarPosResult result)
        {
            var command = new Command(CmdCode.MotorPolarPos, ExecuteMode.Sync)
            {
                Axis = axis,
                Data = procedure
            };
            return EnqueueCommandDown(command, out result);
        }

        /// <summary>
        /// Same synchronous procedure pattern. The result type is MotorStudyResult.
        /// </summary>
        public bool MotorParamStudy(byte axis, byte procedure, out MotorStudyResult result)
        {
            var command = new Command(CmdCode.MotorParamStudy, ExecuteMode.Sync)
            {
                Axis = axis,
                Data = procedure
            };
            return EnqueueCommandDown(command, out result);
        }

        /// <summary>
        /// Same synchronous procedure pattern, returning InstSincalibResult.
        /// </summary>
        public bool InstSincalib(byte axis, byte procedure, out InstSincalibResult result)
        {
            var command = new Command(CmdCode.InstSincalib, ExecuteMode.Sync)
            {
                Axis = axis,
                Data = procedure
            };
            return EnqueueCommandDown(command, out result);
        }

        /// <summary>
        /// The mode is chosen by the caller. The int result is returned only through the out value,
        /// because no upload handler is registered.
        /// </summary>
        public bool AdjustAnalog(byte axis, byte operate, ExecuteMode mode, out int result)
        {
            var command = new Command(CmdCode.AdjustAnalog, mode)
            {
                Axis = axis,
                Data = operate
            };
            return EnqueueCommandDown(command, out result);
        }


        /// <summary>
        /// Returns no value. The download handler writes RAMValue and Status into the given
        /// ParameterInfo itself, and the upload handler reports that single object to
        /// ParameterTarget.
        /// </summary>
        public bool ReadParameterRAMValue(ParameterInfo parameter, ExecuteMode mode)
        {
            var command = new Command(CmdCode.ReadParameterRAMValue, mode)
            {
                Data = parameter
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// ToArray copies the sequence once, so later changes to it do not affect the command. The
        /// 1 given to ParametersCommand is passed through unchanged.
        /// </summary>
        public bool ReadParametersRAMValue(IEnumerable<ParameterInfo> elements, ExecuteMode mode)
        {
            var command = new ParametersCommand(CmdCode.ReadParametersRAMValue, 1, mode)
            {
                Data = elements.ToArray()
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// The value written is the parameter's EEPValue cast to int. The channel's result code
        /// becomes the parameter's Status.
        /// </summary>
        public bool WriteParameterValue(ParameterInfo parameter, ExecuteMode mode)
        {
            var command = new Command(CmdCode.WriteParameterValue, mode)
            {
                Data = parameter
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// The axis alone selects what is flushed. The upload handler tells ParameterTarget that
        /// the flush completed for that axis.
        /// </summary>
        public bool FlushParametersValueToEEP(byte axis, ExecuteMode mode)
        {
            var command = new Command(CmdCode.FlushParametersValueToEEP, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// Synchronous. The type and address travel as a tuple that
        /// ReadParameterValueFromAddressDown unpacks in the same order.
        /// </summary>
        public bool ReadParameterValueFromAddress(byte type, uint address, out int result)
        {
            var command = new Command(CmdCode.ReadParameterValueFromAddress, ExecuteMode.Sync)
            {
                Data = (type, address)
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// Synchronous. The tuple order must match the three-field cast in
        /// WriteParameterValueToAddressDown.
        /// </summary>
        public bool WriteParameterValueToAddress(byte type, uint address, int value)
        {
            var command = new Command(CmdCode.WriteParameterValueToAddress, ExecuteMode.Sync)
            {
                Data = (type, address, value)
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// Stores the read value in the parameter's EEPValue, not in RAMValue.
        /// </summary>
        public bool ReadParameterEEPValue(ParameterInfo parameter, ExecuteMode mode)
        {
            var command = new Command(CmdCode.ReadParameterEEPValue, mode)
            {
                Data = parameter
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// Fills the maximum, minimum, current value and attribute of the parameter in one read.
        /// </summary>
        public bool ReadParameterProperty(ParameterInfo parameter, ExecuteMode mode)
        {
            var command = new Command(CmdCode.ReadParameterProperty, mode)
            {
                Data = parameter
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// Batch version. The download handler groups the array by axis and stops at the first axis
        /// that fails.
        /// </summary>
        public bool ReadParametersProperty(IEnumerable<ParameterInfo> elements, ExecuteMode mode)
        {
            var command = new ParametersCommand(CmdCode.ReadParametersProperty, 8, mode)
            {
                Data = elements.ToArray()
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// Batch write, grouped by axis in the same way as the batch reads.
        /// </summary>
        public bool WriteParametersValue(IEnumerable<ParameterInfo> elements, ExecuteMode mode)
        {
            var command = new ParametersCommand(CmdCode.WriteParametersValue, 8, mode)
            {
                Data = elements.ToArray()
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// The int result is returned through the out value. No upload handler is registered for
        /// this code.
        /// </summary>
        public bool ResetParametersValue(byte axis, ExecuteMode mode, out int result)
        {
            var command = new Command(CmdCode.ResetParametersValue, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);
        }
        /// <summary>
        /// Batch EEP read. The number 16 is passed to ParametersCommand unchanged.
        /// </summary>
        public bool ReadParametersEEPValue(IEnumerable<ParameterInfo> elements, ExecuteMode mode)
        {
            var command = new ParametersCommand(CmdCode.ReadParametersEEPValue, 16, mode)
            {
                Data = elements.ToArray()
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// Reported to ParameterTarget through Driver_OnDefValueRead, separately from the EEP
        /// values.
        /// </summary>
        public bool ReadParametersDEFValue(IEnumerable<ParameterInfo> elements, ExecuteMode mode)
        {
            var command = new ParametersCommand(CmdCode.ReadParametersDEFValue, 16, mode)
            {
                Data = elements.ToArray()
            };
            return EnqueueCommandDown(command);
        }

        /// <summary>
        /// The value lands in the parameter's EEPValue, and the upload step reports it as an
        /// ObjectValue EEP read.
        /// </summary>
        public bool ReadObjectValue(ParameterInfo element, ExecuteMode mode)
        {
            var command = new Command(CmdCode.ReadObjectValue, mode)
            {
                Data = element
            };
            return EnqueueCommandDown(command);
        }

        /// <summary>
        /// Uses the object-dictionary channel call. The index is cast to short there, not to byte
        /// as for plain parameters.
        /// </summary>
        public bool WriteObjectValue(ParameterInfo element, ExecuteMode mode)
        {
            var command = new Command(CmdCode.WriteObjectValue, mode)
            {
                Data = element
            };
            return EnqueueCommandDown(command);
        }

        /// <summary>
        /// Batch object write, grouped by axis in the download handler.
        /// </summary>
        public bool WriteObjectsValue(IEnumerable<ParameterInfo> elements, ExecuteMode mode)
        {
            var command = new ParametersCommand(CmdCode.WriteObjectsValue, 1, mode)
            {
                Data = elements.ToArray()
            };
            return EnqueueCommandDown(command);
        }

        /// <summary>
        /// The upload handler reports the flush for both the ParameterValue and the ObjectValue
        /// types.
        /// </summary>
        public bool FlushObjectsToEEP(byte axis, ExecuteMode mode)
        {
            var command = new Command(CmdCode.FlushObjectsToEEP, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command);
        }

        /// <summary>
        /// Like ResetParametersValue, the result is returned only through the out value.
        /// </summary>
        public bool ResetObjectsValue(byte axis, ExecuteMode mode, out int result)
        {
            var command = new Command(CmdCode.ResetObjectsValue, mode)
            {
                Axis = axis
            };
            return EnqueueCommandDown(command, out result);
        }

        /// <summary>
        /// Batch property read for objects, grouped by axis.
        /// </summary>
        public bool ReadObjectsProperty(IEnumerable<ParameterInfo> elements, ExecuteMode mode)
        {
            var command = new ParametersCommand(CmdCode.ReadObjectsProperty, 8, mode)
            {
                Data = elements.ToArray()
            };
            return EnqueueCommandDown(command);
        }

        /// <summary>
        /// The download handler splits the batch by DataLength, so long entries are read one at a
        /// time.
        /// </summary>
        public bool ReadObjectsValue(IEnumerable<ParameterInfo> elements, ExecuteMode mode)
        {
            var command = new ParametersCommand(CmdCode.ReadObjectValues, 16, mode)
            {
                Data = elements.ToArray()
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// Synchronous. When omitted, period defaults to byte.MaxValue (255) and items to null, and
        /// all three values go to the channel unchanged.
        /// </summary>
        public bool WaveOperate(byte action, byte period = byte.MaxValue, WaveAddress[] items = null)
        {
             var command = new Command(CmdCode.WaveOperate, ExecuteMode.Sync)
            {
                Data = (action, period, items)
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// Defaults to 512000 samples and starts at Score 80. ReadWaveDataUp enumerates waveItems,
        /// so the upload step needs a non-null array whenever any data arrived.
        /// </summary>
        public bool ReadWaveData(ExecuteMode mode, (WaveAddress address, WaveItem[] items)[] waveItems = null, int pickNum = 512000)
        {
            var command = new LoopReadCommand(CmdCode.ReadWaveData, mode)
            {
                TargetNum = pickNum,
                Data = waveItems,
                Score = 80
            };
            return EnqueueCommandDown(command);
        }
        /// <summary>
        /// Synchronous. The trigger is passed to the channel unchanged.
        /// </summary>
        public bool WriteWaveTrigger(WaveTrigger trigger)
        {
            var command = new Command(CmdCode.WriteWaveTrigger, ExecuteMode.Sync)
            {
                Data = trigger
            };
            return EnqueueCommandDown(command);
            
        }
        #endregion
        #region Upload_Thread
        //上传 包括CommuUpAttribute
        public void LoopUp(object obj)
        {
            // A null or non-source state leaves cts null, and the condition then keeps the loop
            // running.
            var cts = obj as CancellationTokenSource;
            while (cts == null || !cts.IsCancellationRequested)
            {
                // Takes at most one command per pass and runs its upload step on this pool thread.
                if (upCommands.TryDequeue(out var command))
                {
                    ExecuteCommandUp(command);
                }
                // Sleep(0) gives up the rest of the time slice between polls instead of blocking.
                Thread.Sleep(0);
            }
        }

        //执行
        private void ExecuteCommandUp(Command command)
        {
            // 参数设置
            command.IsUp = true;
            // Commands with Status false, or with no registered upload handler, leave this method
            // without any handler or Finalize call.
            if (command.Status && CommandProcess.TryGetValue((command.CmdCode, false), out var action))
            {
                // The summary is built once and used only in the log lines below.
                var totalinfo = $"{command.Id}|{command.CmdCode}|{command.GUID}|{command.ExecuteMode}";
                try
                {
                    if (command.Status)
                    {
                        action.Invoke(command);
                    }
                    // Finalize runs after the handler, and the finally block below runs it again.
                    command.Finalize();
                }
                catch (OperationCanceledException ex) 
                {
                    // All three exception types are logged the same way. None of them is rethrown,
                    // so the upload loop keeps running.
                    LogHelper.Error($"UpError：{totalinfo}|{ex.GetChainMessage()}", LogLevel.Error);
                }
                catch (ThreadAbortException ex)
                {
                    LogHelper.Error($"UpError：{totalinfo}|{ex.GetChainMessage()}", LogLevel.Error);
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"UpError：{totalinfo}|{ex.GetChainMessage()}", LogLevel.Error);
                }
                finally
                {
                    // Runs whether or not the handler threw.
                    command.Finalize();
                }
            }
        }

        //驱动器 - 升级固件 - 获取软件版本
        [CommuUp(CmdCode.ReadDriverVersion)]
        private void ReadDriverVersionUp(Command command)
        {
            (DriverVersion driverVersion, BootVersion bootVersion) result = ((DriverVersion driverVersion, BootVersion bootVersion))command.Result;
            // The fields are taken from the tuple that ReadDriverVersionDown stored in Result.
            var driverVersion = result.driverVersion;
            var bootVersion = result.bootVersion;
            driver.Update_DriverVersion(driverVersion, bootVersion);
        }

        //驱动器 - 升级固件 - 固件升级
        [CommuUp(CmdCode.UpdateFirmwareProgress)]
        private void WriteFirmwareUp(Command command)
        {
            // Each progress value arrives as its own command built with Status true, so it passes
            // the check in ExecuteCommandUp.
            AppService.FirmwareTarget.InitUpgrade((UpgradeProgress)command.Result);
        }
        //驱动器 - 升级固件 - 复位
        [CommuUp(CmdCode.ResetSoftware)]
        private void ResetSoftwareUp(Command command)
        {      
            // Result carries only the two flags, and resetTime stays in Data. A failed reset never
            // gets here, so the driver mode is left unchanged.
            var result = ((bool isBootMode, bool forceUpdate))command.Result;
            var isBootMode = result.isBootMode;
            var forceUpdate = result.forceUpdate;
            driver.Update_Mode(isBootMode, forceUpdate);
        }

        //驱动器 - 工作模式 - 主机信息
        [CommuUp(CmdCode.ReadDriverModel)]
        private void ReadDriverModelUp(Command command)
        {
            // The as cast yields null when Result is not a DriverModel, and that null is passed to
            // the driver.
            var val = command.Result as DriverModel;
            driver.Update_DriverModel(val);
        }
        //驱动器 - 工作模式 - 电机信息
        [CommuUp(CmdCode.ReadMotorModel)]
        private void ReadMotorModelUp(Command command)
        {
            // The direct cast requires Result to be a MotorModel.
            driver.Update_MotorModel(command.Axis, (MotorModel)command.Result);
        }
        //驱动器 - 注册信息
        [CommuUp(CmdCode.ReadRegisterInfo)]
        private void ReadRegisterInfoUp(Command command)
        {
            // Reached only when the register read succeeded, because failed commands skip the
            // upload step.
            driver.Update_RegisterInfo((RegisterInfo)command.Result);
          
        }



        //驱动器 - 运行状态 - 参数
        [CommuUp(CmdCode.ReadBaseValue)]
        private void ReadBaseValueUp(Command command)
        {
            // Indexed by the command's axis.
            AppService.WaveTarget.BaseValue[command.Axis] =(BaseValue) command.Result;
        }
        //驱动器 - 运行状态 - 参数 - 轴名称
        [CommuUp(CmdCode.ReadAxisName)]
        private void ReadAxisNameUp(Command command)
        {
            // Stores the name read from the drive.
            AppService.BaseTarget.AxisNames[command.Axis] = (string)command.Result;
        }
        //驱动器 - 运行状态 - 参数 - 轴名称 - 修改
        [CommuUp(CmdCode.WriteAxisName)]
        private void WriteAxisNameUp(Command command)
        {
            // Uses Data, the name that was sent, since the write returns no name.
            AppService.BaseTarget.AxisNames[command.Axis] = (string)command.Data;
        }


        //驱动器 - 故障报警 - 屏蔽设置
        [CommuUp(CmdCode.ReadAlarmMasks)]
        private void ReadAlarmMasksUp(Command command)
        {
            // Replaces the mask list for the axis with the array read from the drive.
            AppService.AlarmTarget.InitAlarmMasks(command.Axis, (int[])command.Result);
        }
        //驱动器 - 工作模式 - 电机信息 - 设定 
        [CommuUp(CmdCode.WriteMotorModel)]
        private void WriteMotorModelUp(Command command)
        {
            // Stores the MotorSn that was sent, so the view shows what was written.
            AppService.Driver.MotorSn[command.Axis] = ((MotorSn)command.Data);
        }

        //功能设置 - 序列号设置
        [CommuUp(CmdCode.WriteDriverModel)]
        private void WriteDriverModelUp(Command command)
        {
            // Stores the DriverSn that was sent.
            driver.Update_SeriesNo((DriverSn)command.Data);
        }

        //驱动轴 - 试运行 - JOG - 伺服使能
        [CommuUp(CmdCode.ReadServoStatus)]
        private void ReadServoStatusUp(Command command)
        {
            // Stored per axis for the trial-run view.
            AppService.TrialRunTarget.ServoStatus[command.Axis] = (ServoStatus)command.Result;
        }

        //监控数据 - 指令脉冲
        [CommuUp(CmdCode.ReadCmdPulse)]
        private void ReadCmdPulseUp(Command command)
        {
            // The unboxing cast requires Result to hold an int.
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.InstructionPulse, (int)command.Result);
        }
        //监控数据 - 反馈脉冲
        [CommuUp(CmdCode.ReadFeedbackPulseCounter)]
        private void ReadFeedbackPulseCounterUp(Command command)
        {
            // Same int unboxing as the command pulse.
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.FeedbackPulse, (int)command.Result);
        }
        //监控数据 - 母线电压
        [CommuUp(CmdCode.ReadDriverLVT)]
        private void ReadDriverLVTUp(Command command)
        {
            // All four values come from one DriverLVT read, so they always update together.
            var LVT = (DriverLVT)command.Result;
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.LoadRate, LVT.LoadRate);
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.RebirthLoadRate, LVT.RebirthLoadRate);
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.SupplyVoltage, LVT.SupplyVoltage);//主电路直流电压
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.DriverTemperature, LVT.DriverTemperature);
        }
        //监控数据 - 速度反馈
        [CommuUp(CmdCode.ReadSpeed)]
        private void ReadSpeedUp(Command command)
        {
            // Unboxing to short needs Result to hold exactly a short.
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.Speed, (short)command.Result);
        }
        //监控数据 - 转矩反馈
        [CommuUp(CmdCode.ReadTorque)]
        private void ReadTorqueUp(Command command)
        {
            // Same exact-type unboxing as speed.
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.Torque, (short)command.Result);
        }
        //监控数据 - 偏移计数器
        [CommuUp(CmdCode.ReadDeviation)]
        private void ReadDeviationUp(Command command)
        {
            // Both offsets come from one read.
            var data = (DriverDeviation)command.Result;
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.CommandPositionOffset, data.CommandPositionOffset);
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.EncoderPositionOffset, data.EncoderPositionOffset);
        }
        //监控数据 - 输入信号
        [CommuUp(CmdCode.ReadInPort)]
        private void ReadInPortUp(Command command)
        {
            //输入状态 
            var data = (PortInfo)command.Result;
            //更新引脚状态
            foreach (var pin in AppService.PinTarget.PhysicalInfos[command.Axis].Where(p => p.Direction == Direction.In))
            {
                // The physical pin state uses the physical bit for the pin index.
                pin.Enabled = data.GetPhysicalValue(pin.Index);
            }
            //更新ilo
            foreach (var pin in AppService.PinTarget.LogicalInfos[command.Axis].Where(p => p.Direction == Direction.In))
            {
                // Logical pins read the logical bit at their index.
                pin.Enabled = data.GetLogicalValue(pin.Index);
            }
            //更新input
            foreach (var pin in AppService.PinTarget.Pins[command.Axis].Where(p => p.Direction == Direction.In))
            {
                // The pin value also uses the physical bit, so it matches the state set above.
                pin.Value = data.GetPhysicalValue(pin.Index);
            }

            //更新输入信号状态
            foreach (var fun in AppService.PinTarget.FunctionIn[command.Axis])
            {
                // Input functions are indexed in the logical space.
                fun.Enable = data.GetLogicalValue(fun.Index);
            }
        }
      
        //监控数据 - 输出信号
        [CommuUp(CmdCode.ReadOutPort)]
        private void ReadOutPortUp(Command command)
        {
            //输出状态 
            var data = (PortInfo)command.Result;
            //更新引脚状态
            foreach (var pin in AppService.PinTarget.PhysicalInfos[command.Axis].Where(p => p.Direction == Direction.Out))
            {
                // Only pins with direction Out are touched, so input pins keep the values that
                // ReadInPortUp set.
                pin.Enabled = data.GetPhysicalValue(pin.Index);
            }
            //更新ilo
            foreach (var pin in AppService.PinTarget.LogicalInfos[command.Axis].Where(p => p.Direction == Direction.Out))
            {
                // Logical output state, read from the logical bit at the pin index.
                pin.Enabled = data.GetLogicalValue(pin.Index);
            }
            //更新output
            foreach (var pin in AppService.PinTarget.Pins[command.Axis].Where(p => p.Direction == Direction.Out))
            {
                // Output pin values use the physical bit at their index.
                pin.Value = data.GetPhysicalValue(pin.Index);
            }

            //更新输出信号状态
            foreach (var fun in AppService.PinTarget.FunctionOut[command.Axis])
            {
                // Output functions use the logical bit, as input functions do.
                fun.Enable = data.GetLogicalValue(fun.Index);
            }
        }
        //监控数据 - 警告信号
        [CommuUp(CmdCode.ReadWarnings)]
        private void ReadWarningsUp(Command command)
        {
            //报警状态
            var warnings = ((StatusInputOutput)command.Result).GetWarnings();
            // The same warnings go to AlarmTarget and to the monitor table.
            AppService.AlarmTarget.InitWarnings(command.Axis, warnings);
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.Warnings, warnings);
        }

        //监控数据 - 输入输出 
        [CommuUp(CmdCode.ReadAnalogInputVoltage)]
        private void ReadAnalogInputVoltageUp(Command command)
        {
            //输出电压
            var ai = (AnalogInputVoltage)command.Result;
            // Each voltage gets its own monitor entry.
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.InputValue1, ai.InputValue1);
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.InputValue2, ai.InputValue2);
        }

        //监控数据 - 外部编码器 
        [CommuUp(CmdCode.ReadExternalGrating)]
        private void ReadExternalGratingUp(Command command)
        {
            // The whole object is stored as one value.
            var data = (ExternalGrating)command.Result;
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.ExternalGrating, data);

        }
        //监控数据- 绝对值编码器 
        [CommuUp(CmdCode.ReadAbsoluteEncoder)]
        private void ReadAbsoluteEncoderUp(Command command)
        {
            // Three entries from one encoder read.
            var data = (AbsoluteEncoder)command.Result;
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.EncoderLap, data.Lap);
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.EncoderMultiTurn, data.MultiTurn);
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.EncoderStatus, data.Status);
        }

        //监控数据 - 内部监控数据
        [CommuUp(CmdCode.ReadInnerMonitorDataDS)]
        private void ReadInnerMonitorDataDSUp(Command command)
        {
            // All four values come from the same InnerDataDS snapshot.
            var data = (InnerDataDS)command.Result;
            //电机
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.MotorTemperature, data.MotorTemperature);
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.CurrentAngle, data.CurrentAngle);
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.SingleCircleData, data.SingleCircleData);
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.SignState, data.SignState);
        }
        //功能设置 - 试运行 - 状态
        [CommuUp(CmdCode.ReadTrialRunState)]
        private void ReadTrialRunStateUp(Command command)
        {
            // Only Moving == 1 counts as moving.
            var result = (TrialRunState)command.Result;
            AppService.TrialRunTarget.IsMoving[command.Axis] = result.Moving == 1;
            AppService.TrialRunTarget.TrialPositionUpper[command.Axis] = result.MaxPulse;
            AppService.TrialRunTarget.TrialPositionLower[command.Axis] = result.MinPulse;
            AppService.TrialRunTarget.TrialPosition[command.Axis] = result.CurPulse;
        }
        //增益计算 - 增益计算步骤-
        [CommuUp(CmdCode.ReadGainEstimateParameter)]
        private void ReadGainEstimateParameterUp(Command command)
        {
            //计算结果
            var data = (GainEstimateParameter)command.Data;
            // The estimate is stored as text on the data object itself, not in a target
            // collection.
            data.EstimateValue = command.Result.ToString();
        }
        //增益计算 - 增益计算步骤-OPEN
        [CommuUp(CmdCode.ReadGainVibFrequency)]
        private void ReadGainVibFrequencyUp(Command command)
        {
        

            // The frequency is unboxed as an int.
            AppService.GainTarget.GainVibFrequencys[command.Axis] = (int)command.Result;
        }

        //ipm
        [CommuUp(CmdCode.ReadFFTData)]
        private void ReadFFTDataUp(Command _command)
        {
            // Joins every chunk queued by the download passes, in order. For example, two chunks
            // of 256 values give one list of 512.
            var result = new List<int>();
            var command = (LoopReadCommand)_command;
            while (command.Results.Count>0)
                result.AddRange((int[])command.Results.Dequeue());

            // The joined list replaces the FFT data for the axis.
            AppService.FFTTarget.InitFFTData(command.Axis, result);

        }


        //揩油补偿+电机静态摩擦补偿 
        [CommuUp(CmdCode.RubCompensateWaveData)]
        private void RubCompensateWaveDataUp(Command command)
        {
            // Result holds the channel's bool, because the download handler always sets Status to
            // true.
            AppService.GainTarget.RubCompensateWaveDataOperateResult= (bool)command.Result;
        }
        //揩油补偿+电机静态摩擦补偿 -参数
        [CommuUp(CmdCode.RubCompensateParam)]
        private void RubCompensateParamUp(Command command)
        {
            // The channel reads the four axis values as a GainRubCompensateInfo.
            var info = (GainRubCompensateInfo)command.Result;
            AppService.GainTarget.RubCompensateParams[command.Axis] = new List<short> { info.Resistance, info.RatedCurrent, info.RatedTorque, info.Inertia };
        }

        //参数分析-机械分析
        [CommuUp(CmdCode.ReadMechanicalAnalysisData)]
        private void ReadMechanicalAnalysisDataUp(Command _command)
        {
            // Drains the chunks in queue order.
            var result = new List<byte>();
            var command = (LoopReadCommand)_command;
            while (command.Results.Count > 0)
                result.AddRange((byte[])command.Results.Dequeue());
        }


        //参数 - ram - 读取 步骤 - 绝对值
        [CommuUp(CmdCode.ReadParameterRAMValue)]
        private void ReadParameterValueUp(Command command)
        {

            // The parameter object already holds the value written by the download handler. It is
            // wrapped in a one-element array to share the batch callback.
            AppService.ParameterTarget.Driver_OnRamValueRead(ParameterType.Normal, new ParameterInfo[1]
            {
               (ParameterInfo)command.Data
             });
        }
        //参数 - ram - 读取 步骤 - 数组
        [CommuUp(CmdCode.ReadParametersRAMValue)]
        private void ReadParametersRAMValueUp(Command command)
        {
            // Data is the array copied in ReadParametersRAMValue, now carrying the read values.
            AppService.ParameterTarget.Driver_OnRamValueRead(ParameterType.Normal, ((ParameterInfo[])command.Data));
        }


        //参数 - ram - 写入 步骤 - 绝对值
        [CommuUp(CmdCode.WriteParameterValue)]

        private void WriteParameterValueUp(Command command)
        {
            // Reports the single written parameter, whose Status holds the channel's result code.
            AppService.ParameterTarget.Driver_OnParamWrited(ParameterType.Normal, new ParameterInfo[1]
            {
                (ParameterInfo)command.Data
            });
        }
        //参数 - ram - 写入 步骤 - 绝对值 - EEP
        [CommuUp(CmdCode.FlushParametersValueToEEP)]
        private void FlushParametersValueToEEPUp(Command command)
        {
            // A flush is reported per axis and not per parameter.
            AppService.ParameterTarget.Driver_OnEEPFlushed(ParameterType.Normal, command.Axis);
        }
        //参数 - EEP - 读取 步骤 - 绝对值
        [CommuUp(CmdCode.ReadParameterEEPValue)]
        private void ReadParameterEEPValueUp(Command command)
        {
            // The value sits in the parameter's EEPValue, set by the download handler.
            AppService.ParameterTarget.Driver_OnEEPValueRead(ParameterType.Normal, new ParameterInfo[1] {
                (ParameterInfo)command.Data
            });

        }
        //参数 - EEP - 读取 步骤 - 绝对值 - 属性
        [CommuUp(CmdCode.ReadParameterProperty)]
        private void ReadParameterPropertyUp(Command command)
        {
            // Max, min, value and attribute are already on the object.
            AppService.ParameterTarget.Driver_OnPropertyRead(ParameterType.Normal, new ParameterInfo[1] {
                (ParameterInfo)command.Data
            });
        }
        //参数 - EEP - 读取 步骤 - 数组 - 属性
        [CommuUp(CmdCode.ReadParametersProperty)]
        private void ReadParametersPropertyUp(Command command)
        {
            // Batch property read, reported as a whole array.
            AppService.ParameterTarget.Driver_OnPropertyRead(ParameterType.Normal, ((ParameterInfo[])command.Data));
        }
        //参数 - EEP - 写入 步骤 - 绝对值
        [CommuUp(CmdCode.WriteParametersValue)]
        private void WriteParametersValueUp(Command command)
        {
            // Reports every parameter in the batch, including axes after the first failure. Those
            // are skipped anyway, because a failed command has Status false and never reaches this
            // handler.
            AppService.ParameterTarget.Driver_OnParamWrited(ParameterType.Normal, (ParameterInfo[])command.Data);
        }
        //参数 - EEP - 读取 步骤 - 绝对值- 所有 
        [CommuUp(CmdCode.ReadParametersEEPValue)]
        private void ReadParametersEEPValueUp(Command command)
        {
            // Batch EEP values.
            AppService.ParameterTarget.Driver_OnEEPValueRead(ParameterType.Normal, ((ParameterInfo[])command.Data));
        }
        //参数 - EEP - 读取 步骤 - 绝对值- 所有  默认值
        [CommuUp(CmdCode.ReadParametersDEFValue)]
        private void ReadParametersDEFValueUp(Command command)
        {
            // Default values go through their own callback.
            AppService.ParameterTarget.Driver_OnDefValueRead(ParameterType.Normal, ((ParameterInfo[])command.Data));

        }



        //参数 - 对象字典 - 读取 步骤 - 绝对值
        [CommuUp(CmdCode.ReadObjectValue)]
        private void ReadObjectValueUp(Command command)
        {
            // Object reads are reported through the EEP callback because the download handler
            // stores the value in EEPValue.
            AppService.ParameterTarget.Driver_OnEEPValueRead(ParameterType.Object, new ParameterInfo[1] {
                (ParameterInfo)command.Data
            });
        }
        //参数 - 对象字典 - 写入 步骤 - 绝对值
        [CommuUp(CmdCode.WriteObjectValue)]
        private void WriteObjectValueUp(Command command)
        {
            // A single object write, marked ObjectValue.
            AppService.ParameterTarget.Driver_OnParamWrited(ParameterType.Object, new ParameterInfo[1] {
                (ParameterInfo)command.Data
            });
        }
        //参数 - 对象字典 - 写入 步骤 - 数组
        [CommuUp(CmdCode.WriteObjectsValue)]
        private void WriteObjectsValueUp(Command command)
        {
            // Batch object write.
            AppService.ParameterTarget.Driver_OnParamWrited(ParameterType.Object, (ParameterInfo[])command.Data);
        }
        //参数 - 对象字典 - 写入 步骤 - 数组 - EEP
        [CommuUp(CmdCode.FlushObjectsToEEP)]
        private void FlushObjectsToEEPUp(Command command)
        {
            // Notifies both parameter types for the same axis, in this order.
            AppService.ParameterTarget.Driver_OnEEPFlushed(ParameterType.Normal, command.Axis);
            AppService.ParameterTarget.Driver_OnEEPFlushed(ParameterType.Object, command.Axis);
        }
        //参数 - 对象字典 - 读取 步骤 - 数组- 属性
        [CommuUp(CmdCode.ReadObjectsProperty)]
        private void ReadObjectsPropertyUp(Command command)
        {
            // Object properties, reported as ObjectValue.
            AppService.ParameterTarget.Driver_OnPropertyRead(ParameterType.Object, (ParameterInfo[])command.Data);
        }

        //参数 - 对象字典 - 读取 步骤 - 数组- 所有  DB16 
        [CommuUp(CmdCode.ReadObjectValues)]
        private void ReadObjectsValueUp(Command command)
        {
            // Both the batched short objects and the one-by-one long objects are on this array.
            AppService.ParameterTarget.Driver_OnEEPValueRead(ParameterType.Object, ((ParameterInfo[])command.Data));
        }
        //串口示波器 - 波形数据
        [CommuUp(CmdCode.ReadWaveData)]
        private void ReadWaveDataUp(Command _command)
        {
            // Each queued WaveData is one chunk. Score is adjusted from the busiest chunk in this
            // batch.
            var command = (LoopReadCommand)_command;
            // Holds the largest load seen among the chunks processed here.
            double load =0;
            
            // The as cast gives null when Data is not a tuple array. The next line then needs a
            // non-null array.
            var items = command.Data as (WaveAddress address, WaveItem[] items)[];
            // One empty list per WaveItem across all addresses. ToDictionary throws if the same
            // WaveItem appears twice.
            var result = items.SelectMany(p => p.Item2).ToDictionary(p => p, p =>new List<long>());
            while (command.Results.Count > 0)
            {
                var wave = (WaveData)command.Results.Dequeue();
                // The load of a chunk is its summed counts divided by 200. For example, counts
                // {150, 30} give 180 / 200 = 0.9.
                load = Math.Max(load, wave.Counts.Sum(p => p) / 200.0);
                // At most half of the first channel's count and at most WaitNum. Counts[0] = 100
                // with WaitNum 30 gives 30, and with WaitNum 80 gives 50.
                var pickNum = Math.Min(command.WaitNum,wave.Counts[0]/2);//采集数量的倒2
                // PickNum adds up what this handler has taken across all batches.
                command.PickNum += pickNum;
                foreach (var pair in wave.GetProcessedValues(items))
                {
                    // Every item gets the same number of samples from this chunk, so the lists
                    // stay the same length.
                    result[pair.Key].AddRange(pair.Value.Take(pickNum));
                }
            }
            // Below 0.85, Score drops by one but never below 1. For example, load 0.7 turns 80
            // into 79.
            if (load < 0.85)
                command.Score = Math.Max(1, command.Score - 1);
            // Above 0.95, Score rises by one but never above 500. Between the two limits it stays
            // the same.
            if (load > 0.95)
                command.Score = Math.Min(500, command.Score + 1);
            // IsFinish tells WaveTarget whether this is the final batch.
            AppService.WaveTarget.InitWaveData(result,command.IsFinish);
        }








        //驱动器 - 故障报警 - 当前故障码
        [CommuUp(CmdCode.ReadAlarms)]
        private void ReadAlarmsUp(Command command)
        {
            // The same array goes to both targets.
            var alarms = (int[])command.Result;
            AppService.AlarmTarget.InitAlarms(command.Axis, alarms);
            AppService.MonitorTarget.Management.SetValue(command.Axis, MonitorConfig.Type2.Alarms, alarms);
        }
        //驱动器 - 故障报警 - 历史故障
        [CommuUp(CmdCode.ReadHistoryAlarms)]
        private void ReadHistoryAlarmsUp(Command command)
        {
            // History alarms go to AlarmTarget only.
            AppService.AlarmTarget.InitHistoryAlarms(command.Axis, (int[])command.Result);
        }
        #endregion
        //下达 包括CommuDownAttribute 与 CommuUpAttribute
        #region Download_Thread
        public void LoopDown(object obj)
        {
            // Same cancellation handling as LoopUp.
            var cts = obj as CancellationTokenSource;
            while (cts == null||!cts.IsCancellationRequested)
            {
                
                     // Masking with Boot and comparing to Boot is the same test as HasFlag, so
                     // this picks the queue chosen in EnqueueCommandDown.
                     var tryResult = DriverMode.Boot.Equals(driver.Mode & DriverMode.Boot) ? bootCommands.TryDequeue(out var command) : normalCommands.TryDequeue(out command);
                    if (tryResult)
                    {
                        // Runs the download step under the shared semaphore.
                        ExecuteCommandDown(command);
                        //完成且成功，更新UI                        
                        upCommands.Enqueue(command);                        
                    }
                // Sleep(0) gives up the time slice between polls.
                Thread.Sleep(0);
            }
        }

        /// <summary>
        /// A single slot shared by this loop and synchronous callers, so only one download handler
        /// uses the channel at a time.
        /// </summary>
        Semaphore semaphore = new Semaphore(1, 1);
        private void ExecuteCommandDown(Command command)
        {
            var hasSemaphore = false;
            try
            {
                // WaitOne without a timeout blocks until the slot is free. The flag lets the
                // finally block release only what was taken.
                hasSemaphore = semaphore.WaitOne();
                if (!hasSemaphore)
                    return;
            
            // Codes with no download handler are skipped silently, and the semaphore is still
            // released.
            if (CommandProcess.TryGetValue((command.CmdCode, true), out var action))
            {
                var totalInfo = $"{command.Id}|{command.CmdCode}|{command.ExecuteMode}|{command.GUID}|{command.Tag}";               
              
                    try
                    {
                        // Loop commands are logged at Trace, so frequent polling stays out of
                        // Debug output.
                        LogHelper.Info($"Down：{totalInfo}", command.ExecuteMode==ExecuteMode.Loop?LogLevel.Trace:LogLevel.Debug);
                        // The handler sets Status and Result on the command. They are read later
                        // by the upload step or by the caller.
                        action.Invoke(command);
                    }
                    catch (OperationCanceledException ex)
                    {
                        // Cancellation is only logged. The two catch blocks below also call
                        // Finalize before logging.
                        LogHelper.Error($"DownError：{totalInfo}|{ex.GetChainMessage()}", LogLevel.Error);
                    }
                    catch (ThreadAbortException ex)
                    {
                        // Finalize runs before logging so the command is completed even though the
                        // handler failed.
                        command.Finalize();
                        LogHelper.Error($"DownError：{totalInfo}|{ex.GetChainMessage()}", LogLevel.Error);
                    }
                    catch (Exception ex)
                    {
                        command.Finalize();
                        LogHelper.Error($"DownError：{totalInfo}|{ex.GetChainMessage()}", LogLevel.Error);
                    }
                
            }
            }
            finally
            {
                // Released only if it was acquired, so the count never goes above one.
                if (hasSemaphore)
                    semaphore.Release();
            }
        }




        



        // 下达 - 升级固件 - 获取软件版本
        [CommuDown(CmdCode.ReadDriverVersion)]
        private void ReadDriverVersionDown(Command command)
        {
            // Status is the channel's return value. Both versions are set even when it fails.
            command.Status = Channel.ReadSoftwareVersion(out var driverVersion, out var bootVersion);
            command.Result = (driverVersion, bootVersion);
        }
        // 下达 - 升级固件 - 固件升级
        [CommuDown(CmdCode.UpgradeFirmware)]
        private void UpgradeFirmwareDown(Command command)
        {
            try
            {
                // The Upgrading flag is set for the whole upgrade and cleared in the finally
                // block, so it is removed even if the channel throws.
                driver.Mode |= DriverMode.Upgrading;
                command.Status = Channel.UpgradeFirmware((Firmware)command.Data, (progress) =>
                {
                    // Each callback ANDs Status with whether this progress step reports Completed.
                    command.Status &= progress.Status == UpgradeStatus.Success;
                    // Progress commands go straight to the upload queue, skipping the download
                    // queues, so the view updates while this handler still holds the semaphore.
                    upCommands.Enqueue(new Command(CmdCode.UpdateFirmwareProgress, ExecuteMode.ReadWrite)
                    {
                        Result = progress,
                        Status = true
                    });
                });
            }
            finally
            {
                driver.Mode &= ~DriverMode.Upgrading;
            }

        }
        // 下达 - 升级固件 - 复位
        [CommuDown(CmdCode.ResetSoftware)]

        private void ResetSoftwareDown(Command command)
        {
            // The cast must match the tuple built in ResetSoftware.
            var result = ((bool isBootMode, bool forceUpdate, int resetTime))command.Data;
            var isBootMode = result.isBootMode;
            var forceUpdate = result.forceUpdate;
            var resetTime = result.resetTime;

            // Only isBootMode and resetTime reach the channel.
            command.Status = Channel.ResetSoftware(isBootMode, resetTime);
            // The flags are passed on for ResetSoftwareUp to apply to the driver.
            command.Result = (isBootMode, forceUpdate);
        }

        //客户端 - >驱动器 - 工作模式 - 轴地址
        [CommuDown(CmdCode.ReadAxisAddress)]
        private void GetAxisAddressDown(Command command)
        {
            // The address is returned through Result only.
            command.Status = Channel.ReadAxisAddress(command.Axis, out var address);
            command.Result = address;
        }
        //客户端 - >驱动器 - 工作模式 - 主机信息
        [CommuDown(CmdCode.ReadDriverModel)]
        private void ReadDriverModelDown(Command command)
        {
            // The model is set on Result even if the read failed.
            command.Status = Channel.ReadDriverModel(out var driverModel);
            command.Result = driverModel;
        }
        //客户端 - >驱动器 - 工作模式 - 电机信息
        [CommuDown(CmdCode.ReadMotorModel)]
        private void ReadMotorModelDown(Command command)
        {
            // Reads for the axis on the command.
            command.Status = Channel.ReadMotorModel(command.Axis, out var motorModel);
            command.Result = motorModel;
        }
        //客户端 - >驱动器 - 注册信息
        [CommuDown(CmdCode.ReadRegisterInfo)]
        private void ReadRegisterInfoDown(Command command)
        {
            // The model string from Data is passed to the channel.
            command.Status = Channel.ReadRegisterInfo((string)command.Data, out var rinfo);
            command.Result = rinfo;
        }

        //客户端 - >驱动器 - 运行状态 - 参数 - 双轴同步
        [CommuDown(CmdCode.ReadGantryConfig)]
        private void ReadGantryAxisConfigDown(Command command)
        {
            // Not tied to an axis.
            command.Status = Channel.ReadGantryAxisConfig(out var config);
            command.Result = config;
        }
        //客户端 - >驱动器 - 运行状态 - 参数
        [CommuDown(CmdCode.ReadBaseValue)]
        private void ReadBaseValueDown(Command command)
        {
            // Per-axis base values.
            command.Status =Channel.ReadBaseValue(command.Axis,out var result);
            command.Result = result;
        }
        //客户端 - >驱动器 - 运行状态 - 参数 - 轴名称
        [CommuDown(CmdCode.ReadAxisName)]
        private void ReadAxisNameDown(Command command)
        {
            // The name is read into Result.
            command.Status = Channel.ReadAxisName(command.Axis, out var name);
            command.Result = name;
        }
        //客户端 -> 驱动器 - 运行状态 - 参数 - 轴名称 - 修改
        [CommuDown(CmdCode.WriteAxisName)]
        private void WriteAxisNameDown(Command command)
        {
            // The name comes from Data.
            command.Status = Channel.WriteAxisName(command.Axis, (string)command.Data);
        }


        //客户端 -> 驱动器 - 故障报警 - 屏蔽设置
        [CommuDown(CmdCode.WriteAlarmMasks)]
        private void WriteAlarmMasksDown(Command command)
        {
            // Data is the sequence given to WriteAlarmMasks and is enumerated once here.
            var masks = (IEnumerable<int>)command.Data;
            // Thirty-two bytes hold 256 mask bits.
            var data = new byte[32];
            foreach (var item in masks)
            {
                // Index 13 gives byte 13 / 8 = 1 and bit 13 % 8 = 5, so data[1] gets 0x20. Indices
                // outside 0 to 255 throw.
                int i = item / 8;
                int j = item % 8;
                data[i] |= (byte)(1 << j);
            }
            // The whole bitmap is written in one call.
            command.Status = Channel.WriteAlarmMasks(command.Axis, data);
        }
        //客户端 -> 驱动器 - 故障报警 -屏蔽设置 - 加载 
        [CommuDown(CmdCode.ReadAlarmMasks)]
        public void ReadAlarmMasksDown(Command command)
        {
            // Returned through Result for ReadAlarmMasksUp.
            command.Status = Channel.ReadAlarmMasks(command.Axis, out var masks);
            command.Result = masks;
        }
        //客户端 -> 驱动器 - 工作模式 - 电机信息 - 设定 
        [CommuDown(CmdCode.WriteMotorModel)]
        private void WriteMotorModelDown(Command command)
        {
            // The serial number from Data is sent to the channel.
            command.Status = Channel.WriteMotorSerialNo(command.Axis, (MotorSn)command.Data);
        }



        //客户端 -> 驱动器 - 功能设置 - 序列号设置
        [CommuDown(CmdCode.WriteDriverModel)]

        private void WriteDriverModelDown(Command command)
        {
            // The as cast passes null when Data is not a DriverSn. The state is stored as an int.
            command.Status = Channel.WriteDriverSerialNo(command.Data as DriverSn, out var state);
            command.Result = (int)state;
        }
        [CommuDown(CmdCode.WriteRegisterInfo)]        
        private void WriteRegisterInfoDown(Command command)
        {
            // Splits a nibble into four bytes, lowest bit first. For example, 0xB (1011) gives {1,
            // 1, 0, 1}.
            Func<byte, byte[]> byte2array = (byte p) => new byte[4] {
                      (byte)(p&0b1),
                      (byte)(p>>1&0b1),
                      (byte)(p>>2&0b1),
                      (byte)(p>>3&0b1),
            };
            // The reverse of byte2array. Each group of four bit-bytes becomes one nibble, so {1,
            // 1, 0, 1} gives 11. A trailing group shorter than four is dropped.
            Func<byte[], byte[]> byteArr2array = (byte[] p) =>
            {
                var result = new byte[p.Length / 4];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] |= p[4 * i + 0];
                    result[i] |= (byte)(p[4 * i + 1] << 1);
                    result[i] |= (byte)(p[4 * i + 2] << 2);
                    result[i] |= (byte)(p[4 * i + 3] << 3);
                }
                return result;
            };
            // A 64-entry index table. Output position i takes the element at data[IP_1_Table[i]],
            // so the input must have 64 entries.
            var IP_1_Table = new[]
            {
                39,  7, 47, 15, 55, 23, 63, 31,
                38,  6, 46, 14, 54, 22, 62, 30,
                37,  5, 45, 13, 53, 21, 61, 29,
                36,  4, 44, 12, 52, 20, 60, 28,
                35,  3, 43, 11, 51, 19, 59, 27,
                34,  2, 42, 10, 50, 18, 58, 26,
                33,  1, 41,  9, 49, 17, 57, 25,
                32,  0, 40,  8, 48, 16, 56, 24
            };
            // Data holds the code given to WriteRegisterInfo.
            var regCode = (string)command.Data;

            // Only codes of exactly 16 characters are processed. Null or any other length leaves
            // Status and Result unset.
            if (regCode != null && regCode.Length == 16)
            {
              
                // Sixteen hex digits of four bits each give 64 elements. A character that is not a
                // hex digit throws FormatException, which ExecuteCommandDown catches.
                var data = regCode.SelectMany(p => byte2array((byte)Convert.ToInt32(p.ToString(), 16))).ToArray();
                // The elements are reordered by the table, then packed back into 16 nibble values.
                data = byteArr2array(data.Select((b, i) => data[IP_1_Table[i]]).ToArray());

                // The 30-second deadline is checked after each attempt, so at least one write is
                // always made.
                var endTime = DateTime.Now.AddSeconds(30.0);
                byte isUnlockCode = 0;
                do
                {
                    // Result holds the channel's return value and result its out code. A code of 0
                    // succeeds, 4 repeats the write, and anything else fails.
                    command.Result = Channel.WriteRegisterInfo(data, isUnlockCode,out var result);
                    if (result == 0)
                    {
                        command.Status = true;
                        break;
                    }
                    if (result != 4)
                    {
                        command.Status = false;
                        break;
                    }
                    // After a 4, further attempts send isUnlockCode as 1 and wait 500 ms. If the
                    // deadline passes while 4 keeps coming back, the loop ends without setting
                    // Status.
                    isUnlockCode =1;                           
                    Thread.Sleep(500);
                } while (DateTime.Now < endTime);
            }
        }

        //客户端 - >驱动器 - 工作模式 - 轴地址 - 修改
        [CommuDown(CmdCode.WriteAxisAddress)]
        private void WriteAxisAddressDown(Command command)
        {
            // The address is cast from Data as a uint.
            command.Status = Channel.WriteAxisAddress(command.Axis, (uint)command.Data);
        }
        //客户端 - >驱动器 - 运行状态 - 参数 - 双轴同步 - 修改
        [CommuDown(CmdCode.WriteGantryConfig)]
        private void WriteGantryAxisConfigDown(Command command)
        {
            // The whole configuration is written in one call.
            command.Status = Channel.WriteGantryAxisConfig((GantryConfig)command.Data);
        }





        //客户端 - >驱动器 - 运行状态 - 伺服使能状态
        [CommuDown(CmdCode.ReadServoStatus)]

        private void ReadServoStatusDown(Command command)
        {
            // The servo status goes to Result.
            command.Status = Channel.ReadServoStatus(command.Axis, out var result);
            command.Result = result;
        }
        //客户端 - >驱动器 - 运行状态 - 监控数据 - 指令脉冲 
        [CommuDown(CmdCode.ReadCmdPulse)]
        private void ReadCmdPulseDown(Command command)
        {
            // The pulse count goes to Result.
            command.Status = Channel.ReadCmdPulse(command.Axis, out var val);
            command.Result = val;
        }
        //客户端 - >驱动器 - 运行状态 - 监控数据     - 反馈脉冲
        [CommuDown(CmdCode.ReadFeedbackPulseCounter)]
        private void ReadFeedbackPulseCounterDown(Command command)
        {
            // The feedback pulse count goes to Result.
            command.Status = Channel.ReadFeedbackPulse(command.Axis, out var val);
            command.Result = val;
        }
        //客户端 - >驱动器 - 运行状态 - 监控数据 - 母线电压，负载率，功率，环境温度
        [CommuDown(CmdCode.ReadDriverLVT)]
        private void ReadDriverLVTDown(Command command)
        {
            // One call returns all four values.
            command.Status = Channel.ReadDriverLVT(command.Axis, out var result);
            command.Result = result;
        }
        //客户端 - >驱动器 - 运行状态 - 监控数据 - 转速反馈
        [CommuDown(CmdCode.ReadSpeed)]
        private void ReadSpeedDown(Command command)
        {
            // Speed as read from the drive.
            command.Status = Channel.ReadSpeed(command.Axis, out var val);
            command.Result = val;
        }
        //客户端 - >驱动器 - 运行状态 - 监控数据 - 转矩反馈
        [CommuDown(CmdCode.ReadTorque)]
        private void ReadTorqueDown(Command command)
        {
            // Torque as read from the drive.
            command.Status = Channel.ReadTorque(command.Axis, out var val);
            command.Result = val;
        }
        //客户端 - >驱动器 - 运行状态 - 监控数据 - 偏移计数器
        [CommuDown(CmdCode.ReadDeviation)]
        private void ReadDeviationDown(Command command)
        {
            // Deviation data for the axis.
            command.Status = Channel.ReadDeviation(command.Axis, out var data);
            command.Result = data;
        }
        //客户端 - >驱动器 - 运行状态 - 监控数据 - 输入信号
        [CommuDown(CmdCode.ReadInPort)]
        private void ReadInPortDown(Command command)
        {
            // Input port states.
            command.Status = Channel.ReadInPort(command.Axis, out var status);
            command.Result = status;
        }
        //客户端 - >驱动器 - 运行状态 - 监控数据 - 输出信号
        [CommuDown(CmdCode.ReadOutPort)]
        private void ReadOutPortDown(Command command)
        {
            // Output port states.
            command.Status = Channel.ReadOutPort(command.Axis, out var status);
            command.Result = status;
        }
        [CommuDown(CmdCode.PortForceOutput)]
        private void PortForceOutputDown(Command command)
        {
            // Position 0 is the mask and position 1 the flag, as built in PortOutputForced.
            var data = (object[])command.Data;
            // The same bool goes to both Result and Status.
            command.Result = command.Status = Channel.ForcePinOutput(command.Axis, (bool)data[1], (short)data[0]);
        }
        //客户端 - >驱动器 - 运行状态 - 监控数据 - 警告信号
        [CommuDown(CmdCode.ReadWarnings)]
        private void ReadWarningsDown(Command command)
        {
            // Warnings come from the status input and output read.
            command.Status = Channel.ReadStatusInputOutput(command.Axis, out var status);
            command.Result = status;
        }
        //客户端 - >驱动器 - 运行状态 - 监控数据 -输入输出
        [CommuDown(CmdCode.ReadAnalogInputVoltage)]
        private void ReadAnalogInputVoltageDown(Command command)
        {
            // Two analog voltages in one object.
            command.Status = Channel.ReadAnalogInputVoltage(command.Axis, out var ai);
            command.Result = ai;
        }
        //客户端 - >驱动器 - 运行状态 - 监控数据 - 外部编码器
        [CommuDown(CmdCode.ReadExternalGrating)]
        private void ReadExternalGratingDown(Command command)
        {

            // External encoder data for the axis.
            command.Status = Channel.ReadExternalGrating(command.Axis, out var data);
            command.Result = data;
        }
        //客户端 - >驱动器 - 运行状态 - 监控数据 - 绝对值编码器
        [CommuDown(CmdCode.ReadAbsoluteEncoder)]
        private void ReadAbsoluteEncoderDown(Command command)
        {
            // Absolute encoder data for the axis.
            command.Status = Channel.ReadAbsoluteEncoder(command.Axis, out var data);
            command.Result = data;
        }
        //客户端 - >驱动器 - 运行状态 - 监控数据 - 内部监控数据
        [CommuDown(CmdCode.ReadInnerMonitorDataDS)]
        private void ReadInnerMonitorDataDSDown(Command command)
        {
            // Inner monitor data for the axis.
            command.Status = Channel.ReadInnerDataDS(command.Axis, out var data);
            command.Result = data;
        }

        //客户端 - >驱动器 - 功能设置 - 试运行 - 参数
        [CommuDown(CmdCode.WriteTrialRunParameterValue)]
        private void WriteTrialRunParamValueDown(Command command)
        {
            // The axis, sub-index and value come from the ParameterInfo.
            var data = (ParameterInfo)command.Data;
            // SubIndex is sent as a byte and EEPValue as an int.
            command.Status = Channel.SetTrialRunParam(data.Axis, (byte)data.SubIndex, (int)data.EEPValue);
            // 0 means success and -2 failure, the same convention the parameter reads use.
            data.Status = command.Status ? 0 : -2;

        }
        //客户端 - >驱动器 - 功能设置 - 试运行 - Jog
        [CommuDown(CmdCode.ReadTrialRunState)]
        private void ReadTrialRunStateDown(Command command)
        {
            // The trial-run state goes to Result.
            command.Status = Channel.ReadTrialRunState(command.Axis, out var result);
            command.Result = result;
        }
        [CommuDown(CmdCode.TrialRunOperate)]
        private void TrialRunOperateDown(Command command)
        {
            // Data is unboxed as TrialCmd and then converted to a byte.
            command.Status = Channel.TrialRunOperate(command.Axis, (byte)(TrialCmd)command.Data);

        }
        [CommuDown(CmdCode.SetTrialRunFormState)]
        private void SetTrialRunFormStateDown(Command command)
        {
            // Data is unboxed as a bool.
            command.Status = Channel.SetTrialRunFormState((bool)command.Data);
        }


        //客户端 - >驱动器 - 功能设置 - 增益计算 - 增益计算步骤
        [CommuDown(CmdCode.ReadGainEstimateParameter)]
        private void ReadGainEstimateParameterDown(Command command)
        {
            // Index and sub-index come from the Parameter and are sent as bytes.
            var value = (Parameter)command.Data;
            // The estimate goes to Result for the upload handler.
            command.Status = Channel.ReadGainEstimateParameter(command.Axis, (byte)value.Index, (byte)value.SubIndex, out var result);
            command.Result = result;
        }
        //客户端 - >驱动器 - 功能设置 - 增益计算 - 增益计算步骤-OPEN
        [CommuDown(CmdCode.ReadGainVibFrequency)]
        private void ReadGainVibFrequencyDown(Command command)
        {
            // The vibration frequency goes to Result.
            command.Status = Channel.ReadGainVibFrequency(command.Axis, out var result);
            command.Result = result;
        }
        //客户端 - >驱动器 - 功能设置 - 增益计算 - 增益计算步骤-OPEN-IPM
        [CommuDown(CmdCode.ReadFFTData)]
        private void ReadFFTDataDown(Command _command)
        {
            // The cast requires a LoopReadCommand, which ReadFFTData builds.
            var command = (LoopReadCommand)_command;
            // PickNum is the read offset, sent as a short. A chunk is queued only when the read
            // succeeds.
            if (command.Status=Channel.ReadFFTData(command.Axis, (byte)command.Data, (short)command.PickNum, out var result))
            {
                // Advancing by the chunk length gives the next offset. Two chunks of 256 bring it
                // to 512.
                command.PickNum += result.Length;
                command.Results.Enqueue(result);
            }
        }


        //客户端 - >驱动器 - 揩油补偿+电机静态摩擦补偿 
        [CommuDown(CmdCode.RubCompensateOperate)]
        private void RubCompensateOperateDown(Command command)
        {
            // The operate byte is sent unchanged.
            command.Status = Channel.RubCompensateOperate(command.Axis, (byte)command.Data);
        }
        //驱动器-客户端 - 揩油补偿+电机静态摩擦补偿 - 计算波形
        [CommuDown(CmdCode.RubCompensateWaveData)]
        private void RubCompensateWaveDataDown(Command command)
        {
            // Status is always true, so the channel's answer travels in Result instead.
            command.Status = true;

            command.Result= Channel.RubCompensateWaveData(command.Axis, (byte)command.Data
            );
        }
        //驱动器-客户端 - 揩油补偿+电机静态摩擦补偿 - 参数
        [CommuDown(CmdCode.RubCompensateParam)]
        private void RubCompensateParamDown(Command command)
        {
            // The parameters go to Result.
            command.Status = Channel.RubCompensateParam(command.Axis, out var data);

            command.Result = data;
        }
        //驱动器-客户端 - 参数分析 - 机械分析
        [CommuDown(CmdCode.ReadMechanicalAnalysisData)]
        private void ReadMechanicalAnalysisDataDown(Command _command)
        {

            // Same chunked pattern as ReadFFTDataDown, with the offset sent as a ushort.
            var command = (LoopReadCommand)_command;
            if (command.Status= Channel.ReadMechanicalAnalysisData(command.Axis, (ushort)command.PickNum, 32,
              out var result))
            {
                // The offset moves by the number of bytes read.
                command.PickNum += result.Length;
                command.Results.Enqueue(result);
            }
        }
        //客户端 ->驱动器 - 功能设置 -标准操作 - 电机编码器设置 

        [CommuDown(CmdCode.ResetEncoder)]
        private void ResetEncoderDown(Command command)
        {
            // No result is returned, only the status.
            command.Status = Channel.ResetEncoder(command.Axis);
        }
        [CommuDown(CmdCode.ZeroingEncoder)]
        public void ZeroingEncoderDown(Command command) {
             // Only the status is kept.
             command.Status = Channel.ZeroingEncoder(command.Axis,out var result);
            
        }
        //客户端 -> 驱动器 - 功能设置 - 平台动作 - 电机自动设置
        [CommuDown(CmdCode.MotorAutoSetting)]
        private void MotorAutoSettingDown(Command command)
        {
            // The procedure byte comes from Data.
            command.Status = Channel.MotorAutoSetting(command.Axis, (byte)command.Data, out var data);
            command.Result = data;
        }
        //客户端 - >驱动器 - 平台动作 - 电机磁极位置推断
        [CommuDown(CmdCode.MotorPolarPos)]
        public void MotorPolarPosDown(Command command)
        {
            // Same procedure pattern.
            command.Status = Channel.MotorPolarPos(command.Axis, (byte)command.Data, out var data);
            command.Result = data;
        }
        //客户端 - >驱动器 - 平台动作 - 电机参数测定
        [CommuDown(CmdCode.MotorParamStudy)]
        private void MotorParamStudyDown(Command command)
        {
            // Same procedure pattern.
            command.Status = Channel.MotorParamStudy(command.Axis, (byte)command.Data, out var result);
            command.Result = result;
        }
        [CommuDown(CmdCode.InstSincalib)]
        public void InstSincalibDown(Command command)
        {
            // Same procedure pattern.
            command.Status = Channel.InstSincalib(command.Axis, (byte)command.Data, out var result);
            command.Result = result;
        }




        //驱动器->客户端 - 参数分析 - 模拟量 - 
        [CommuDown(CmdCode.AdjustAnalog)]
        private void AdjustAnalogDown(Command command)
        {
            // The adjust result goes to Result.
            command.Status = Channel.AnalogAdjustOperate(command.Axis, (byte)command.Data, out var result);
            command.Result = result;
        }

        //驱动器->客户端 - 参数设置 - 参数 - RAM 通过地址
        [CommuDown(CmdCode.ReadParameterRAMValue)]
        private void ReadParameterValueDown(Command command)
        {
            // The parameter object is both the request and the place the answer is written.
            var parameter = (ParameterInfo)command.Data;
            // Index and sub-index are sent as bytes.
            command.Status = Channel.ReadParamterRAMValue(parameter.Axis, (byte)parameter.Index, (byte)parameter.SubIndex, out var val);
            command.Result = val;
            // Written into the object so the views see it through the parameter as well as through
            // Result.
            parameter.RAMValue = val;
            // 0 on success and -2 on failure.
            parameter.Status = command.Status ? 0 : -2;
        }
        //驱动器 -客户端 - 参数设置 - 参数 - RAM 通过地址
        [CommuDown(CmdCode.ReadParametersRAMValue)]
        private void ReadParametersRAMValueDown(Command command)
        {
            // The array built in ReadParametersRAMValue.
            var parameters = (ParameterInfo[])command.Data;

            // One channel call per axis. For parameters on axes 0, 0 and 1 that makes two calls,
            // and the first failing axis stops the loop with Status false.
            foreach (var parameter in parameters.GroupBy(p => p.Axis))
            {
                var commandStatus = Channel.ReadParametersRAMValue(parameter.Key, parameter.ToArray());
                if (!commandStatus)
                {
                    command.Status = false;
                    return;
                }
            }
            // Reached only when every axis succeeded. An empty array also gives true.
            command.Status = true;
        }

        // 驱动器 -客户端 - 参数设置 - 参数 - 写入 
        [CommuDown(CmdCode.WriteParameterValue)]
        private void WriteParameterValueDown(Command command)
        {
            // The parameter carries the axis, index, sub-index and value.
            var parameter = (ParameterInfo)command.Data;
            // Status comes from the channel, and the result code is kept separately.
            command.Status = Channel.WriteParameterValue(parameter.Axis, (byte)parameter.Index, (byte)parameter.SubIndex, (int)parameter.EEPValue, out var result);
            command.Result = result;
            // The raw result code, not the 0 or -2 convention.
            parameter.Status = result;
        }
        //驱动器 -客户端 - 参数设置 - 参数 - EEP
        [CommuDown(CmdCode.FlushParametersValueToEEP)]
        private void FlushParametersValueToEEPDown(Command command)
        {
            // Flushes the axis.
            command.Status = Channel.FlushParametersValueToEEP(command.Axis);
        }

        //驱动器 -客户端 - 参数设置 - 参数 - 绝对地址
        [CommuDown(CmdCode.ReadParameterValueFromAddress)]
        private void ReadParameterValueFromAddressDown(Command command)
        {
            // The cast must match the tuple in ReadParameterValueFromAddress.
            var value = ((byte type, uint address))command.Data;
            var type = value.type;
            var address = value.address;

            // The value read goes to Result.
            command.Status = Channel.ReadParameterValueFromAddress(type, address, out var result);
            command.Result = result;
        }
        //驱动器 -客户端 - 参数设置 - 参数 - 绝对地址
        [CommuDown(CmdCode.WriteParameterValueToAddress)]
        private void WriteParameterValueToAddressDown(Command command)
        {
            // The cast must match the three-field tuple in WriteParameterValueToAddress.
            var value = ((byte type, uint address, int val))command.Data;
            var type = value.type;
            var address = value.address;
            var val = value.val;
            // Only the status comes back.
            command.Status = Channel.WriteParameterValueToAddress(type, address, val);
        }
        //驱动器 -客户端 - 参数设置 - 参数 - EEP
        [CommuDown(CmdCode.ReadParameterEEPValue)]

        private void ReadParameterEEPValueDown(Command command)
        {
            // The value read is stored as the EEP value.
            var parameter = (ParameterInfo)command.Data;
            // Index and sub-index are sent as bytes.
            command.Status = Channel.ReadParameterEEPValue(parameter.Axis, (byte)parameter.Index, (byte)parameter.SubIndex, out var val);
            command.Result = val;
            parameter.EEPValue = val;
            // 0 or -2, as for RAM reads.
            parameter.Status = command.Status ? 0 : -2;
        }
        //驱动器 -客户端 - 参数设置 - 参数 - EEP - 属性
        [CommuDown(CmdCode.ReadParameterProperty)]
        private void ReadParameterPropertyDown(Command command)
        {
            // One call returns all the property fields.
            var parameter = (ParameterInfo)command.Data;
            command.Status = Channel.ReadParameterProperty(parameter.Axis, (byte)parameter.Index, (byte)parameter.SubIndex, out var property);
            command.Result = property;
            // Max and min are taken from the property.
            parameter.MaxValue = property.Max;
            parameter.MinValue = property.Min;
            // The property's current value goes to RAMValue.
            parameter.RAMValue = property.Value;
            parameter.Attribute = property.Attribute;
            // 0 or -2.
            parameter.Status = command.Status ? 0 : -2;
        }
        //驱动器 -客户端 - 参数设置 - 参数 - EEP   - 属性
        [CommuDown(CmdCode.ReadParametersProperty)]
        private void ReadParametersPropertyDown(Command command)
        {
            // Grouped by axis like the other batch handlers.
            var parameters = (ParameterInfo[])command.Data;
            foreach (var parameter in parameters.GroupBy(p => p.Axis))
            {
                var commandStatus = Channel.ReadParametersProperty(parameter.Key, parameter.ToArray());
                if (!commandStatus)
                {
                    command.Status = false;
                    return;
                }
            }
            // All axes succeeded, or the array was empty.
            command.Status = true;
        }

        //驱动器 -客户端 - 参数设置 - 参数 - EEP - 写入 
        [CommuDown(CmdCode.WriteParametersValue)]
        private void WriteParametersValueDown(Command command)
        {
            // The parameters passed to WriteParametersValue.
            var parameters = (ParameterInfo[])command.Data;

            foreach (var parameter in parameters.GroupBy(p => p.Axis))
            {
                // One write per axis group.
                var commandStatus = Channel.WriteParametersValue(parameter.Key, parameter.ToArray());
                if (!commandStatus)
                {
                    command.Status = false;
                    return;
                }
            }
            // True only if every group succeeded.
            command.Status = true;
        }
        //驱动器 -客户端 - 参数设置 - 参数 - EEP - 写入 - 所有
        [CommuDown(CmdCode.ResetParametersValue)]
        private void ResetParametersValueDown(Command command)
        {
            // The result code goes to Result.
            command.Status = Channel.ResetParametersValue(command.Axis, out var result);
            command.Result = result;
        }
        //驱动器 -客户端 - 参数设置 - 参数 - EEP   - 所有
        [CommuDown(CmdCode.ReadParametersEEPValue)]
        private void ReadParametersEEPValueDown(Command command)
        {
            // Grouped by axis.
            var parameters = (ParameterInfo[])command.Data;
            foreach (var parameter in parameters.GroupBy(p => p.Axis))
            {
                var commandStatus = Channel.ReadParametersEEPValue(parameter.Key, parameter.ToArray());
                if (!commandStatus)
                {
                    command.Status = false;
                    return;
                }
            }
            // True when all groups succeeded.
            command.Status = true;
        }

        //驱动器 -客户端 - 参数设置 - 参数 - EEP   - 默认
        [CommuDown(CmdCode.ReadParametersDEFValue)]
        private void ReadParametersDEFValueDown(Command command)
        {
            // Grouped by axis.
            var parameters = (ParameterInfo[])command.Data;
            foreach (var parameter in parameters.GroupBy(p => p.Axis))
            {
                var commandStatus = Channel.ReadParametersDEFValue(parameter.Key, parameter.ToArray());
                if (!commandStatus)
                {
                    command.Status = false;
                    return;
                }

            }
            // True when all groups succeeded.
            command.Status = true;
        }
        //驱动器 -客户端 - 串口示波器 - 启动停止

        [CommuDown(CmdCode.WaveOperate)]
        private void WaveOperateDown(Command command)
        {
            // Deconstructs the tuple built in WaveOperate.
            var (action, period, items) = ((byte action, byte period, WaveAddress[] items))command.Data;
            // All three values go to the channel.
            command.Status = Channel.WaveOperate(action, period, items);
        }
        //驱动器 -客户端 - 串口示波器 - 波形数据
        [CommuDown(CmdCode.ReadWaveData)]
        private void ReadWaveDataDown(Command _command)
        {
            Console.WriteLine("ReadWaveDataUp:");
            // The cast requires the LoopReadCommand built by ReadWaveData.
            var command = (LoopReadCommand)_command;
            // A read that succeeds still queues nothing when data is null or every count is zero.
            if (command.Status = Channel.ReadWaveData(out WaveData data))
            {
                if(data!=null)
                    if (data.Counts.Any(p => p > 0))
                    {
                        command.Results.Enqueue(data);
                        // Tag holds the first count, which the download log line includes.
                        command.Tag=data.Counts[0];
                    }
            }
        }
        [CommuDown(CmdCode.WriteWaveTrigger)]
        private void WriteWaveTriggerDown(Command command)
        {
            // The trigger is passed unchanged.
            command.Status = Channel.WriteWaveTrigger((WaveTrigger)command.Data);
        }


        //驱动器 - 客户端 - 通信 - 设置波特率
        [CommuDown(CmdCode.SetBaudRate)]
        private void SetBaudRateDown(Command command)
        {
            // Data is unboxed as an int.
            command.Status = Channel.SetBaudRate((int)command.Data);
        }


        //客户端 - >驱动器 - 故障报警 - 当前故障码
        [CommuDown(CmdCode.ReadAlarms)]
        private void ReadAlarmsDown(Command command)
        {
            // The current alarms go to Result.
            command.Status = Channel.ReadAlarms(command.Axis, out var alarms);
            command.Result = alarms;
        }
        //客户端 - >驱动器 - 故障报警 - 历史故障
        [CommuDown(CmdCode.ReadHistoryAlarms)]
        private void ReadHistoryAlarmsDown(Command command)
        {
            // The history alarms go to Result.
            command.Status = Channel.ReadHistoryAlarms(command.Axis, out var alarms);
            command.Result = alarms;
        }
        //客户端 - >驱动器 - 故障报警 - 清除历史故障
        [CommuDown(CmdCode.ClearHistoryAlarms)]
        private void ClearHistoryAlarmsDown(Command command)
        {
            // Only the status comes back.
            command.Status = Channel.ClearHistoryAlarms(command.Axis);
        }
        //客户端 - >驱动器 - 故障报警 - 故障清除
        [CommuDown(CmdCode.ClearAlarms)]
        private void ClearAlarmsDown(Command command)
        {
            // Only the status comes back.
            command.Status = Channel.ClearAlarms(command.Axis);
        }

        // 驱动器 -客户端 - 参数设置 - 参数 - EEP
        [CommuDown(CmdCode.ReadObjectValue)]

        private void ReadObjectValueDown(Command command)
        {
            // A single object entry.
            var parameter = (ParameterInfo)command.Data;
            // The index is sent as a short. The error out value is not used here.
            command.Status = Channel.ReadObjectValue(parameter.Axis, (short)parameter.Index, (byte)parameter.SubIndex, out var val,out var error);
            command.Result = val;
            parameter.EEPValue = val;
            // 0 or -2.
            parameter.Status = command.Status ? 0 : -2;
        }
        //驱动器 -客户端 - 参数设置 - 参数 - 写入 
        [CommuDown(CmdCode.WriteObjectValue)]

        private void WriteObjectValueDown(Command command)
        {
            // A single object write.
            var parameter = (ParameterInfo)command.Data;
            // The channel's result code comes back in val.
            command.Status = Channel.WriteObjectValue(parameter.Axis, (short)parameter.Index, (byte)parameter.SubIndex, (int)parameter.EEPValue, out var val);
            command.Result = val;
            // Status takes the raw code.
            parameter.Status = val;
        }
        //驱动器 -客户端 - 参数设置 - 参数 - 写入 
        [CommuDown(CmdCode.WriteObjectsValue)]
        private void WriteObjectsValueDown(Command command)
        {

            // The batch array.
            var parameters = (ParameterInfo[])command.Data;
            foreach (var parameter in parameters.GroupBy(p => p.Axis))
            {
                // One call per axis.
                var commandStatus = Channel.WriteObjectsValue(parameter.Key, parameter.ToArray());
                if (!commandStatus)
                {
                    command.Status = false;
                    return;
                }

            }
            // All groups succeeded.
            command.Status = true;
        }
        //驱动器 -客户端 - 参数设置 - 对象字典 - EEP
        [CommuDown(CmdCode.FlushObjectsToEEP)]
        private void FlushObjectsValueToEEPDown(Command command)
        {
            // Flushes the objects for the axis.
            command.Status = Channel.FlushObjectsValueToEEP(command.Axis);
        }
        //驱动器 -客户端 - 参数设置 - 对象字典 - EEP - 所有
        
        [CommuDown(CmdCode.ResetObjectsValue)]
        private void ResetObjectsValueDown(Command command)
        {
            // The result code goes to Result.
            command.Status = Channel.ResetObjectsValue(command.Axis, out var result);
            command.Result = result;
        }
        //驱动器 -客户端 - 参数设置 - 参数 - EEP   - 属性
        [CommuDown(CmdCode.ReadObjectsProperty)]
        private void ReadObjectsPropertyDown(Command command)
        {
            // Grouped by axis.
            var parameters = (ParameterInfo[])command.Data;
            foreach (var parameter in parameters.GroupBy(p => p.Axis))
            {
                var commandStatus = Channel.ReadObjectsProperty(parameter.Key, parameter.ToArray());
                if (!commandStatus)
                {
                    command.Status = false;
                    return;
                }
            }
            // True when all groups succeeded.
            command.Status = true;
        }
        //驱动器 -客户端 - 参数设置 - 参数 - EEP 
        [CommuDown(CmdCode.ReadObjectValues)]
        private void ReadObjectsValueDown(Command command)
        {
            // Entries are split by DataLength.
            var allParams = (ParameterInfo[])command.Data;

            // Entries of up to 4 bytes are read in batches per axis.
            var shortParams = allParams.Where(p => p.DataLength <= 4).ToArray();
            foreach (var parameter in shortParams.GroupBy(p => p.Axis))
            {
                // A failed batch ends the handler before any long entries are read.
                var commandStatus = Channel.ReadObjectsValue(parameter.Key, parameter.ToArray());
                if (!commandStatus)
                {
                    command.Status = false;
                    return;
                }
            }
            // Longer entries are read one at a time.
            var longParams = allParams.Where(p => p.DataLength > 4).ToArray();
            foreach (var parameter in longParams)
            {
                var commandStatus = Channel.ReadObjectValue(parameter.Axis, (short)parameter.Index, (byte)parameter.SubIndex, out var val,out var error);
                // Only DataReadFailed aborts. Other error codes are stored per parameter and the
                // loop goes on.
                if (error==ErrorCode.DataReadFailed) {
                    command.Status = false;
                    return;
                }                    
                parameter.EEPValue = val;
                // The error code becomes the parameter's Status.
                parameter.Status = (int)error;
            }
            // Reached when no batch failed and no long read reported DataReadFailed.
            command.Status = true;


        }



        [CommuDown(CmdCode.ReadPrintMessage)]
        private void ReadPrintMessageDown(Command command)
        {
            // The message goes to Result.
            command.Status = Channel.ReadPrintMessage(out string result);
            command.Result = result;
        }

        [CommuDown(CmdCode.Empty)]
        private void EmptyFunctionDown(Command command)
        {
            // Always succeeds, so an Empty command passes through both loops without touching the
            // channel.
            command.Status = true;
        }
        #endregion
        /// <summary>
        /// Marks upload handlers for the constructor's reflection scan. The argument names the
        /// CmdCode whose results the marked method applies.
        /// </summary>
        public class CommuUpAttribute : Attribute
        {
            public CmdCode CmdCode { get; }
            public CommuUpAttribute(CmdCode cmdCode) => CmdCode = cmdCode;
        }
    }
}
