/*
 * Models a single drive connection: initialization picks a drive configuration by model name,
 * builds per-axis arrays sized from it, swaps in a communicator and opens it. A set of Update_
 * methods then take data objects (versions, model, serial data, mode, register count) and push
 * them into properties. Most string properties raise PropertyChanged only on an ordinal change.
 * Mode reports through OnModeChanged instead, and link state comes through OnConnectStatusChanged,
 * forwarded from the transmitter. Parameter instructions are routed by type flag to read or write
 * calls on the communicator, and simulated writes are handled locally. An initialization must run
 * before per-axis updates, because the motor collections are created only there.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;

using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;
using Bravevia.IMotion.Config;

namespace Bravevia.IMotion.Servo
{
    public class Driver : IDevice, INotifyPropertyChanged, IDisposable
    {
        #region events 

        /// <summary>
        /// Raised with the transmitter's IsOpen value each time the transmitter reports a status
        /// change while this driver is subscribed, which is from Connect until Disconnect or a
        /// communicator swap.
        /// </summary>
        public event Action<bool> OnConnectStatusChanged;

        /// <summary>
        /// Raised by the Mode setter on a real change, and by Update_Mode when a forced update
        /// finds the mode unchanged; Mode never raises PropertyChanged.
        /// </summary>
        public event Action<DriverMode> OnModeChanged;

        public event Action OnConnectTypeChanged;

        /// <summary>
        /// Raised on every Update_DriverVersion call with the arguments exactly as passed, null
        /// ones included, after the version properties are updated.
        /// </summary>
        public event EventHandler<EventArgs<(DriverVersion driverVer, BootVersion bootVer)>> OnVersionRead;
        #endregion

        #region update property

        #region Update_DriverVerion
        /// <summary>
        /// A null version object or null field keeps the previous value through the ?? fallback, so
        /// a partial reply never blanks a version already shown; each setter raises PropertyChanged
        /// only if the text actually changed.
        /// </summary>
        public void Update_DriverVersion(DriverVersion driverVersion, Data.BootVersion bootVersion)
        {
            if (driverVersion != null)
            {
                DspVersion = driverVersion.DSP ?? DspVersion;
                FpgaVersion = driverVersion.FPGA ?? FpgaVersion;
            }
            if (bootVersion != null)
            {
                BootVersion = bootVersion.Version ?? BootVersion;
            }

            OnVersionRead?.Invoke(this, new EventArgs<(DriverVersion driverVer, Data.BootVersion bootVer)>((driverVersion, bootVersion)));
        }
        #endregion

        #region Update_DriverModel
        /// <summary>
        /// Ignores a null model; otherwise overwrites OriginalModel and SeriesNo directly, without
        /// a configuration lookup, so DisplayedModel is left as it was.
        /// </summary>
        public void Update_DriverModel(DriverModel driverModel)
        {
            if (driverModel != null)
            {
                OriginalModel = driverModel.Model;
                SeriesNo = driverModel.SeriesNo;
            }
        }
        #endregion

        #region Update_MotorModel
        /// <summary>
        /// The axis must be below the collection size, which InitProperty sets to ServoAxisNum, and
        /// result must not be null, since its WiseModel is read unconditionally.
        /// </summary>
        public void Update_MotorModel(byte axis, MotorModel result)
        {
            // If MotorConfig knows the model reported by the drive, its SupplyModel is used;
            // otherwise the drive's own WiseModel string becomes the supply model.
            var model = new MotorModel_Full(result)
            {
                SupplyModel = MotorConfig.TryGetModel(result.WiseModel, out var item) ? item.SupplyModel : result.WiseModel,
            };
            // Replacing the element by index, rather than changing the old object, makes the
            // ObservableCollection raise a Replace notification, so bound views refresh.
            MotorModel[axis] = model;
        }
        #endregion

        #region Update_RegisterInfo
        public void Update_RegisterInfo(RegisterInfo data)
        {
            // The check only skips the setter call; the setter also ignores equal values, and on a
            // change it notifies both RegisterCount and FullSeriesNo.
            if (RegisterCount != data.Count)
            {
                RegisterCount = data.Count;
            }
        }
        #endregion

        #region Update_Mode
        /// <summary>
        /// With forceUpdate, listeners hear OnModeChanged exactly once whether or not the mode
        /// changed: through the Mode setter on a change, through the direct invoke otherwise.
        /// Without it, an unchanged mode raises nothing.
        /// </summary>
        public void Update_Mode(bool isBootMode, bool forceUpdate)
        {
            DriverMode mode = isBootMode ? DriverMode.Boot : DriverMode.Normal;
            if (Mode != mode)
            {
                Mode = mode;
            }
            else if (forceUpdate)
            {
                OnModeChanged?.Invoke(mode);
            }
        }
        #endregion

        #region Update_SeriesNo
        public void Update_SeriesNo(DriverSn driverSn)
        {
            // The model field is an ASCII byte buffer; Trim('\0') strips NUL padding from both
            // ends before the text is used as the model name.
            OriginalModel = Encoding.ASCII.GetString(driverSn.DriverModel).Trim('\0');
            // Looked up with the name as received, dashes included; a name the configuration does
            // not know leaves DisplayedModel equal to OriginalModel.
            var model = DriveConfig.GetDriveModel(originalModel);
            DisplayedModel = model != null ? model.DisplayedModel : OriginalModel;
            // Fields are zero-padded and joined without separators: Month 7, MakeNumber 12, Number
            // 345 give "0007" + "0012" + "00345" = "0007001200345". The padding is a minimum
            // width, so larger values lengthen the string rather than being cut.
            SeriesNo = string.Join(string.Empty, driverSn.Month.ToString("D4"), driverSn.MakeNumber.ToString("D4"), driverSn.Number.ToString("D5"));
        }
        #endregion

        #endregion

        #region InitTime
        /// <summary>
        /// Stamped when the object is built; Initilize restamps it, while the constructors keep the
        /// construction time.
        /// </summary>
        private DateTime initTime = DateTime.Now;
        #endregion

        #region Constructor

        /// <summary>
        /// Leaves Communicator, the axis lists and the motor collections null. DeviceType then
        /// reports Simu, IsOpen is false, and Update_MotorModel cannot be used until Initilize
        /// runs.
        /// </summary>
        public Driver() { }

        /// <summary>
        /// Runs the same steps as Initilize, except that InitTime is not restamped and the connect
        /// result is discarded, so a failed connection shows only through IsOpen.
        /// </summary>
        public Driver(DeviceInfo info)
        {
            Communicator commu;
            // For a simulated device the transmitter in info is not used; a new SimuTransmitter is
            // created instead.
            if (info.Transmitter.DeviceType != DeviceType.Simu)
            {
                commu = new Communicator(this, info.Transmitter);
            }
            else
            {
                commu = new Communicator(this, new SimuTransmitter());
            }

            // Dashes are removed before the lookup, so "AB-100" is searched as "AB100"; an unknown
            // model falls back to DriveConfigItem.Default, which then sets the axis counts.
            var model = DriveConfig.GetDriveModel(info.OriginalModel.Replace("-", string.Empty)) ?? DriveConfigItem.Default;
            // A null IsBoot is treated as normal mode. The serial data from info is applied only
            // after a successful connect; on failure SeriesNo stays empty and RegisterCount zero,
            // as reset by InitializeImpl.
            if (InitializeImpl(model, commu, info.IsBoot ?? false))
            {
                SeriesNo = info.SeriesNo;
                RegisterCount = info.RegisterCount;
            }
        }

        /// <summary>
        /// Builds a simulated driver for a given configuration; the boolean result of InitilizeSimu
        /// is dropped.
        /// </summary>
        public Driver(DriveConfigItem driveModel) => InitilizeSimu(driveModel);
        #endregion

        #region Communicator property
        private Communicator communicator;
        public Communicator Communicator
        {
            get => communicator;
            // Assigning does not stop the old instance or remove its event subscription;
            // InitializeImpl does that teardown before it assigns a new one.
            protected set
            {
                if (Equals(communicator, value))
                    return;
                communicator = value;
            }
        }
        #endregion

        #region InitTime property
        public DateTime InitTime
        {
            get => initTime;
            private set
            {
                if (DateTime.Equals(initTime, value))
                    return;
                initTime = value;
            }
        }
        #endregion

        #region Communicate property
        /// <summary>
        /// With no communicator or transmitter, the device is reported as simulated, which also
        /// sends parameter writes down the local path.
        /// </summary>
        public DeviceType DeviceType => Communicator?.Transmitter?.DeviceType ?? DeviceType.Simu;
        #endregion

        #region DspVersion
        private string dspVersion;
        public string DspVersion
        {
            get => dspVersion;
            set
            {
                if (string.Equals(dspVersion, value, StringComparison.Ordinal))
                    return;
                dspVersion = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DspVersion)));
            }
        }
        #endregion

        #region FpgaVersion
        private string fpgaVersion;
        public string FpgaVersion
        {
            get => fpgaVersion;
            set
            {
                if (string.Equals(fpgaVersion, value, StringComparison.Ordinal))
                    return;
                fpgaVersion = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FpgaVersion)));
            }
        }
        #endregion

        #region BootVersion
        private string bootVersion;
        public string BootVersion
        {
            get => bootVersion;
            set
            {
                if (string.Equals(bootVersion, value, StringComparison.Ordinal))
                    return;
                bootVersion = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BootVersion)));
            }
        }
        #endregion

        #region IsOpen
        /// <summary>
        /// False while no communicator has been assigned.
        /// </summary>
        public bool IsOpen => Communicator?.IsOpen ?? false;
        #endregion

        #region Mode
        private DriverMode mode;
        public DriverMode Mode
        {
            get => mode;
            // Changes are reported only through OnModeChanged, not PropertyChanged, so bindings on
            // Mode must listen to that event.
            set
            {
                if (mode == value)
                    return;

                if (value != mode)
                {
                    mode = value;
                    OnModeChanged?.Invoke(mode);
                }

            }
        }
        #endregion

        #region OriginalModel
        private string originalModel;
        public virtual string OriginalModel
        {
            get => originalModel;
            set
            {
                if (string.Equals(originalModel, value, StringComparison.Ordinal))
                    return;
                originalModel = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OriginalModel)));
            }
        }
        #endregion

        #region DisplayModel
        private string displayedModel;
        public virtual string DisplayedModel
        {
            get => displayedModel;
            set
            {
                if (string.Equals(displayedModel, value, StringComparison.Ordinal))
                    return;
                displayedModel = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayedModel)));
            }
        }
        #endregion

        #region Company
        private string company;
        public string Company
        {
            get => company;
            set
            {
                if (string.Equals(company, value, StringComparison.Ordinal))
                    return;
                company = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Company)));
            }
        }
        #endregion

        #region RemainingHour
        private string remainingHour;
        public string RemainingHour
        {
            get => remainingHour;
            set
            {
                if (string.Equals(remainingHour, value, StringComparison.Ordinal))
                    return;

                remainingHour = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RemainingHour)));
            }
        }
        #endregion

        #region SeriesNo
        private string seriesNo;
        public string SeriesNo
        {
            get => seriesNo;
            set
            {
                if (string.Equals(seriesNo, value, StringComparison.Ordinal))
                    return;
                seriesNo = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SeriesNo)));
                // FullSeriesNo is computed from SeriesNo and RegisterCount and has no setter, so
                // both setters announce it along with their own change.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FullSeriesNo)));
            }
        }
        #endregion

        #region RegisterCount
        private int registerCount;
        public int RegisterCount
        {
            get => registerCount;
            set
            {
                if (registerCount == value)
                    return;
                registerCount = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RegisterCount)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FullSeriesNo)));
            }
        }
        #endregion

        #region FullSeriesNo
        /// <summary>
        /// Empty while SeriesNo is null or empty, whatever RegisterCount is. Otherwise the count is
        /// padded to three digits, so "0007001200345" with 5 gives "0007001200345-005"; counts of
        /// 1000 or more print in full.
        /// </summary>
        public string FullSeriesNo => string.IsNullOrEmpty(SeriesNo) ? string.Empty : string.Join("-", SeriesNo, RegisterCount.ToString("D3"));
        #endregion

        #region DriveModel
        private DriveConfigItem driveModel;
        /// <summary>
        /// DriveModel, the axis counts and the axis lists raise no change notifications; a view
        /// sees new values only if it reads them again after initialization.
        /// </summary>
        public DriveConfigItem DriveModel
        {
            get => driveModel;
            set
            {
                if (Equals(driveModel, value))
                    return;
                driveModel = value;
            }
        }
        #endregion

        #region ServoAxisNum
        private int servoAxisNum;
        public int ServoAxisNum
        {
            get => servoAxisNum;
            protected set
            {
                if (servoAxisNum == value)
                    return;
                servoAxisNum = value;
            }
        }
        #endregion

        #region ServoAxes
        private List<byte> servoAxes;
        public List<byte> ServoAxes
        {
            get => servoAxes;
            set
            {
                if (Equals(servoAxes, value))
                    return;
                servoAxes = value;
            }
        }
        #endregion

        #region AllAxisNum
        private int allAxisNum;
        public int AllAxisNum
        {
            get => allAxisNum;
            protected set
            {
                if (allAxisNum == value)
                    return;
                allAxisNum = value;
            }
        }
        #endregion

        #region AllAxes
        private List<byte> allAxes;
        public List<byte> AllAxes
        {
            get => allAxes;
            protected set
            {
                if (Equals(allAxes, value))
                    return;
                allAxes = value;
            }
        }
        #endregion

        #region Initilize method
        /// <summary>
        /// Restamps InitTime and returns whether the link opened. On failure the driver is still
        /// reconfigured for the requested model and holds the new communicator, without having
        /// started it.
        /// </summary>
        public virtual bool Initilize(DeviceInfo info)
        {
            InitTime = DateTime.Now;

            Communicator commu;
            if (info.Transmitter.DeviceType != DeviceType.Simu)
            {
                commu = new Communicator(this, info.Transmitter);
            }
            else
            {
                commu = new Communicator(this, new SimuTransmitter());
            }

            var model = DriveConfig.GetDriveModel(info.OriginalModel.Replace("-", string.Empty)) ?? DriveConfigItem.Default;
            if (InitializeImpl(model, commu, info.IsBoot ?? false))
            {
                SeriesNo = info.SeriesNo;
                RegisterCount = info.RegisterCount;
                return true;
            }
            return false;
        }

        public bool InitilizeSimu(DriveConfigItem driveModel)
        {
            // Always uses a fresh SimuTransmitter and normal mode; no serial number or register
            // count is applied.
            return InitializeImpl(driveModel, new Communicator(this, new SimuTransmitter()), false);
        }

        /// <summary>
        /// Order matters: serial data and mode are reset first, InitModel must precede InitProperty
        /// because the per-axis arrays take their size from ServoAxisNum, and only then is the link
        /// swapped. Setting Mode here can raise OnModeChanged before any connection exists.
        /// </summary>
        internal bool InitializeImpl(DriveConfigItem driveModel, Communicator commu, bool isBootMode)
        {
            SeriesNo = string.Empty;
            RegisterCount = 0;

            Mode = isBootMode ? DriverMode.Boot : DriverMode.Normal;

            InitModel(driveModel);
            InitProperty();

           
            // An older communicator is stopped, closed and unsubscribed only when a different
            // instance replaces it; passing the current one keeps it open so Connect can reuse it.
            if (Communicator != null && !ReferenceEquals(Communicator, commu))
            {
                Communicator.Stop();
                Communicator.Close();
                Communicator.Transmitter.StatusChanged -= Transmitter_ConnectedStatusChanged;
            }

            // A null commu throws only after the model and per-axis state have been rebuilt and
            // any previous communicator has been closed.
            Communicator = commu ?? throw new ArgumentNullException("commu");

            return Connect();
        }

        #region 监控状态
        /// <summary>
        /// Events from senders that are not an ITransmitter are ignored.
        /// </summary>
        private void Transmitter_ConnectedStatusChanged(object sender, EventArgs e)
        {
            if (sender is ITransmitter transmitter)
            {
                OnConnectStatusChanged?.Invoke(transmitter.IsOpen);
            }
        }
        #endregion

        private void InitModel(DriveConfigItem driverModel)
        {
            DriveModel = driverModel;

            OriginalModel = driverModel.OriginalModel;
            DisplayedModel = driverModel.DisplayedModel;

            ServoAxisNum = driverModel.ServoAxisNum;
            // Axis numbers start at zero: ServoAxisNum 3 gives [0, 1, 2]. The byte cast wraps in
            // the default unchecked context, so an index of 256 would become 0.
            ServoAxes = Enumerable.Range(0, ServoAxisNum).Select(p => (byte)p).ToList();

            // AllAxes comes from a separate count; the per-axis arrays built in InitProperty use
            // ServoAxisNum, not this one.
            AllAxisNum = driverModel.AllAxisNum;
            AllAxes = Enumerable.Range(0, AllAxisNum).Select(p => (byte)p).ToList();
        }

        private void InitProperty()
        {
            // New arrays replace the old ones, so code holding an earlier reference keeps the
            // stale array. The factory runs once per slot, so each axis gets its own MotorSn and
            // MotorModel_Full instance.
            ControlModes = InitArray(() => ControlMode.Position);
            MotorSn = InitArray(() => new MotorSn());
            MotorModel = InitObCollect(() => new MotorModel_Full());
        }
        #endregion

        #region ControlModes
        private ControlMode[] controlModes;
        public ControlMode[] ControlModes
        {
            get => controlModes;
            set
            {
                if (ReferenceEquals(controlModes, value))
                    return;
                controlModes = value;
            }
        }
        #endregion

        #region MotorModel property
        private ObservableCollection<MotorModel_Full> motorModel;
        public ObservableCollection<MotorModel_Full> MotorModel
        {
            get => motorModel;
            set
            {
                if (Equals(motorModel, value))
                    return;
                motorModel = value;
            }
        }
        #endregion

        #region MotorSn
        private MotorSn[] motorSn;
        public MotorSn[] MotorSn
        {
            get => motorSn;
            internal set
            {
                if (Equals(motorSn, value))
                    return;
                motorSn = value;
            }
        }
        #endregion



        internal void Parameter_InstructionChanged(Parameter parameter, ParameterInstruction instruction, ExecuteMode mode)
        {
            // EEPValue is turned into text and parsed as a long, so a null value or non-integer
            // text such as "1.5" makes the call return without sending anything.
            if (parameter == null || !long.TryParse(((IParameter)parameter).EEPValue.ToString(), out long value))
                return;

            // The cast to int keeps the low 32 bits in the default unchecked context, so a parsed
            // 4294967295 is sent as -1.
            var info = new ParameterInfo()
            {
                Axis = ((IParameter)parameter).Axis,
                Index = ((IParameter)parameter).Index,
                SubIndex = ((IParameter)parameter).SubIndex,
                DataLength = ((IParameter)parameter).DataLength,
                EEPValue = (int)value,
            };

            // Branches are tested in order and the first match wins, so a parameter flagged both
            // Direct and Indirect is handled as Direct. Combinations with no branch, such as an
            // Indirect RAM read, do nothing.
            if (parameter.Type.HasFlag(ParameterType.Normal) && instruction == ParameterInstruction.ReadEEPValue)
            {
                Communicator.ReadParameterEEPValue(info, mode);
            }
            else if (parameter.Type.HasFlag(ParameterType.Normal) && instruction == ParameterInstruction.ReadRAMValue)
            {
                Communicator.ReadParameterRAMValue(info, mode);
            }
            else if (parameter.Type.HasFlag(ParameterType.Normal) && instruction == ParameterInstruction.WriteValue)
            {
                // On a simulated device nothing is sent; the EEP value is copied into RAMValue so
                // the write appears to take effect.
                if (DeviceType != DeviceType.Simu)
                {
                    Communicator.WriteParameterValue(info, mode);
                }
                else
                {
                    ((IParameter)parameter).RAMValue = ((IParameter)parameter).EEPValue;
                }
            }
            else if (parameter.Type.HasFlag(ParameterType.Object) && instruction == ParameterInstruction.ReadEEPValue)
            {
                Communicator.ReadObjectValue(info, mode);
            }
            else if (parameter.Type.HasFlag(ParameterType.Object) && instruction == ParameterInstruction.WriteValue)
            {
                if (DeviceType != DeviceType.Simu)
                {
                    Communicator.WriteObjectValue(info, mode);
                }
                else
                {
                    ((IParameter)parameter).RAMValue = ((IParameter)parameter).EEPValue;
                }
            }
            else if (parameter.Type.HasFlag(ParameterType.TrialRun) && instruction == ParameterInstruction.WriteValue)
            {
                // Trial-run writes go to the communicator even on a simulated device.
                Communicator.WriteTrialRunParamValue(info, mode);
            }
        }

        #region PropertyChanged event
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Connect method
        public bool Connect()
        {
            if (Communicator != null)
            {
                // Removing the handler before adding it keeps one subscription however often
                // Connect is called.
                Communicator.Transmitter.StatusChanged -= Transmitter_ConnectedStatusChanged;
                Communicator.Transmitter.StatusChanged += Transmitter_ConnectedStatusChanged;

                // Open is skipped when the link is already open; Start runs in both cases and the
                // call returns true.
                if (Communicator.IsOpen || Communicator.Open())
                {
                    Communicator.Start();
                    return true;
                }
            }
            // False when there is no communicator or Open fails.
            return false;
        }
        #endregion
        #region Disconnect method
        /// <summary>
        /// Stop runs before Close. The communicator itself is kept, so a later Connect reopens the
        /// same link and subscribes again.
        /// </summary>
        public void Disconnect()
        {
            if (Communicator != null)
            {
                Communicator.Stop();
                Communicator.Close();
                Communicator.Transmitter.StatusChanged -= Transmitter_ConnectedStatusChanged;
            }
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Disconnect();
            //去除事件监听
            DelegateHelper.ClearDelegate(this);
        }
        #endregion

        #region Ext method
        /// <summary>
        /// The length comes from ServoAxisNum, so that must be set first. Zero axes give an empty
        /// array, and with no factory each slot holds default(T).
        /// </summary>
        private T[] InitArray<T>(Func<T> getDefValue = null)
        {
            var arr = new T[ServoAxisNum];
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = getDefValue != null ? getDefValue() : default;
            }
            return arr;
        }



        private ObservableCollection<T> InitObCollect<T>(Func<T> getDefValue = null)
        {
            // The collection is filled from the array's elements; the array itself is not kept.
            var result = InitArray(getDefValue);
            return new ObservableCollection<T>(result);
        }
        #endregion
    }
}
