/*
 * Holds one drive parameter's addressing, limits and the default, initial, RAM and EEP values, and
 * notifies bound views through INotifyPropertyChanged whenever any of them changes. Device results
 * arrive through the Init methods, which copy a ParameterInfo's status and values in and set flags
 * in ReadedState. Reads and writes go the other way: the parameter raises InstructionChanged, and
 * the Driver setter subscribes the owning driver's handler to that event. Values are stored only
 * after EC_Utils.GetValue converts them to DataType, so DataType must be set before any value is
 * assigned. The value getters return string.Empty instead of null, and Dirty compares the string
 * forms of InitialValue and EEPValue.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    [DataContract(Name = "Parameter")]
    public class Parameter : IMultipleSetsParameter, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared counter across all instances; each constructor call takes the current value for
        /// Num and then increments it, so Num records construction order.
        /// </summary>
        public static int TOTALNUM;

        /// <summary>
        /// Copies these members explicitly on top of base.Clone, and marks the copy AllReaded so it
        /// counts as fully read without a device round trip.
        /// </summary>
        public override IParameter Clone()
        {
            Parameter parameter = (Parameter)base.Clone();
            parameter.IsMappedObject = this.IsMappedObject;
            parameter.Format = this.Format;
            parameter.EditType = this.EditType;
            parameter.Inputs = this.Inputs;
            parameter.IsExternal = this.IsExternal;
            parameter.ReadedState = ParameterReadedStatus.AllReaded;
            return parameter;
        }

        /// <summary>
        /// Sets the initial, RAM and EEP values of a clone to DEFValue. Assigning EEPValue goes
        /// through SetValue with its callback on, so a WriteValue instruction is raised on the copy
        /// if anything is subscribed to its InstructionChanged.
        /// </summary>
        public virtual IParameter GetDefaultCopy()
        {
            Parameter parameter = (Parameter)((IParameter)this).Clone();
            object defaultValue = parameter.InitialValue = parameter.DEFValue;
            parameter.RAMValue = defaultValue;
            parameter.EEPValue = defaultValue;
            return parameter;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _num;
        public int Num
        {
            get { return this._num;}
            set
            {
                if (this._num == value)
                    return;
                this._num = value;
                RaisePropertyChanged(nameof(Num));
            }
        }

        public virtual int Assortment { get { return Index; } }

        public Parameter()
        {
            this.Num = TOTALNUM++;
        }

        /// <summary>
        /// DataType is assigned before DEFValue because the DEFValue setter converts with
        /// EC_Utils.GetValue(DataType, ...), so the old order matters if these lines are
        /// rearranged.
        /// </summary>
        public Parameter(ParameterConfigItem config)
            : this()
        {
            this.IsMappedObject = config.IsMappedObject;
            this.Format = config.Format;
            this.Axis = (byte)config.Axis;
            this.PrIndex = config.PrIndex;
            this.PrSubIndex = config.PrSubIndex;
            this.Max = config.MaxValue;
            this.Min = config.MinValue;
            this.DataType = config.DataType;
            this.DataLength = config.DataLength;
            this.DEFValue = config.DEFValue;
            this.Attribute = config.Attribute;
            this.Names = config.Names;
            this.Descriptions = config.Descriptions;
            this.Units = config.Units;
            this.EditType = config.EditType;
            this.Inputs = config.Inputs;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isMappedObject;
        public bool IsMappedObject
        {
            get { return this._isMappedObject; }
            set
            {
                if (this._isMappedObject == value)
                    return;
                this._isMappedObject = value;
                // ECIndex, ECSubIndex and Address are all derived from this flag, so views are
                // told to re-read them as well.
                RaisePropertyChanged(nameof(ECIndex), nameof(Address), nameof(ECSubIndex), nameof(IsMappedObject));
            }
        }
        /// <summary>
        /// For mapped objects, Axis 1 with PrIndex 5 gives 0x3000 + 0x800 + 5 = 0x3805; for
        /// unmapped ones both EC values are -1.
        /// </summary>
        public override int ECIndex { get { return IsMappedObject ? (0x3000 + Axis * 0x800 + PrIndex) : -1; } }
        public override int ECSubIndex { get { return IsMappedObject ? (PrSubIndex + 1) : -1; } }
        public override int Index { get { return this.PrIndex; } }
        public override int SubIndex { get { return this.PrSubIndex; } }

        public override int GetHashCode()
        {
            // Packs the axis into bits 24 and up, the index into bits 8 and up, and the sub-index
            // into the low byte; Axis 2, Index 3, SubIndex 4 gives 0x02000304. The fields stay
            // apart only while Index is below 0x10000 and SubIndex below 0x100.
            return this.Axis << 24 | this.Index << 8 | this.SubIndex;
        }

        public virtual void InitRAMValue(ParameterInfo parameter)
        {
            // Results for another axis are ignored. The status is copied first, and the RAM value
            // is taken only if that new status counts as enabled.
            if (this.Axis == parameter.Axis)
            {
                this.Status = (CommunicationStatus)parameter.Status;
                if (this.Enabled)
                {
                    this.RAMValue = parameter.RAMValue;
                }
            }
        }

        public virtual void InitEEPValue(ParameterInfo parameter)
        {
            if (this.Axis == parameter.Axis)
            {
                this.Status = (CommunicationStatus)parameter.Status;
                if (this.Enabled)
                {
                    var tag = parameter.Tag;
                    // The initial value is set when the caller flags the read as initial through a
                    // true bool Tag, or when no initial value exists yet, so later reads leave it
                    // alone.
                    bool isInitialValue = tag is bool && (bool)tag;
                    if (isInitialValue || initialValue == null)
                    {
                        this.InitialValue = parameter.EEPValue;
                    }
                    // Uses check false, so device data skips ParameterUtil.CanSetValue. Because
                    // forced is false, a value whose string form is unchanged raises no EEPValue
                    // event.
                    this.SetValueInner(parameter.EEPValue, false, false);
                    this.ReadedState |= ParameterReadedStatus.EEPValueReaded;
                }
            }
        }

        public virtual void InitDEFValue(ParameterInfo parameter)
        {
            CommunicationStatus status = (CommunicationStatus)parameter.Status;
            // A successful or Disposed result is applied whatever its axis; any other status is
            // applied only when the axis matches.
            if (status == CommunicationStatus.Success)
            {
                this.DEFValue = parameter.DEFValue;
                this.ReadedState |= ParameterReadedStatus.DefValueReaded;
                this.Status = status;
            }
            else if (status == CommunicationStatus.Disposed)
            {
                this.Status = status;
            }
            else if (this.Axis == parameter.Axis)
            {
                this.Status = status;
            }
        }

        public virtual void InitPropertyInfo(ParameterInfo parameter)
        {
            CommunicationStatus status = (CommunicationStatus)parameter.Status;
            if (status == CommunicationStatus.Success)
            {
                // Limits are converted as Int32 before being widened into the long Min and Max.
                this.Max = (int)EC_Utils.GetValue(EC_DataType.INTEGER32, parameter.MaxValue);
                this.Min = (int)EC_Utils.GetValue(EC_DataType.INTEGER32, parameter.MinValue);
                this.RAMValue = parameter.RAMValue;
                this.Attribute = parameter.Attribute;
                this.ReadedState |= ParameterReadedStatus.PropertyReaded;
                this.Status = status;
            }
            else if (status == CommunicationStatus.Disposed)
            {
                this.Status = status;
            }
            else if (this.Axis == parameter.Axis)
            {
                this.Status = status;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public virtual ParameterType Type { get { return ParameterType.Normal; } }

        private string _format;
        public virtual string Format
        {
            // The default format uses only PrIndex and PrSubIndex, so PrIndex 3 with PrSubIndex 7
            // gives "Pr3.07"; a custom format can also use {2} and {3} for ECIndex and ECSubIndex.
            get { return this._format ?? "Pr{0}.{1:D2}"; }
            set
            {
                if (string.Equals(this._format, value, StringComparison.Ordinal))
                    return;
                this._format = value;
                RaisePropertyChanged(nameof(Address), nameof(Format));
            }
        }
        public override string Address { get { return string.Format(this.Format, PrIndex, PrSubIndex, ECIndex, ECSubIndex); } }

        private int setIndex;

        public override int SetIndex
        {
            get
            {
                return this.setIndex;
            }
            set
            {
                if (setIndex != value)
                {
                    setIndex = value;
                    RaisePropertyChanged(nameof(SetIndex));

                    // Changing the set also notifies Name, Description and Unit so views refresh
                    // those texts.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Description"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Unit"));
                }
            }
        }

        string[] inputs;
        public string[] Inputs
        {
            get
            {
                // The getter caches an empty array in place of null, so callers and InputTuples
                // never receive null.
                return inputs = inputs ?? new string[0];
            }
            set
            {
                if (object.Equals(inputs, value))
                    return;
                inputs = value;
                RaisePropertyChanged(nameof(InputTuples), nameof(Inputs));
            }
        }

        public Tuple<string, long>[] InputTuples
        {
            get
            {
                // Each entry is parsed as a number, a colon, then text; "3:Fast" becomes
                // ("3:Fast", 3). long.Parse throws a FormatException if the part before the first
                // colon is not an integer.
                return Inputs?.Select(p => Tuple.Create(p, long.Parse(p.Split(':')[0]))).ToArray();
            }
        }

        ParameterEditType editType;
        public ParameterEditType EditType
        {
            get
            {
                return this.editType;
            }
            set
            {
                if (this.editType == value)
                    return;
                this.editType = value;
                RaisePropertyChanged(nameof(EditType));
            }
        }

        ushort attribute;
        public override ushort Attribute
        {
            get
            {
                return this.attribute;
            }
            set
            {
                if (this.attribute == value)
                    return;
                this.attribute = value;
                RaisePropertyChanged(nameof(Attribute));
            }
        }
        long min = 0;
        public long Min
        {
            get
            {
                return this.min;
            }
            set
            {
                if (this.min == value)
                    return;
                this.min = value;
                // Range and MinValue are derived from Min, so they are notified together with it.
                RaisePropertyChanged(nameof(Range), nameof(MinValue), nameof(Min));
            }
        }
        long max = 0;
        public long Max
        {
            get
            {
                return this.max;
            }
            set
            {
                if (this.max == value)
                    return;
                this.max = value;
                RaisePropertyChanged(nameof(Range), nameof(MaxValue), nameof(Max));
            }
        }
        /// <summary>
        /// Min -10 and Max 100 give "-10 ~ 100".
        /// </summary>
        public string Range { get { return string.Format("{0} ~ {1}", Min, Max); } }
        public override object MinValue { get { return Min; } set { Min = Convert.ToInt64(value); } }
        public override object MaxValue { get { return Max; } set { Max = Convert.ToInt64(value); } }

        object defValue;
        public override object DEFValue
        {
            get
            {
                return defValue ?? string.Empty;
            }
            set
            {
                if (object.Equals(defValue, value))
                    return;
                // The equality check compares the raw incoming value, but the stored value is the
                // converted one.
                defValue = EC_Utils.GetValue(this.DataType, value);
                RaisePropertyChanged(nameof(DEFValue));
            }
        }

        object initialValue;
        public override object InitialValue
        {
            get
            {
                return initialValue ?? string.Empty;
            }
            set
            {
                if (object.Equals(initialValue, value))
                    return;
                initialValue = EC_Utils.GetValue(this.DataType, value);
                // Dirty depends on InitialValue, so it is notified too.
                RaisePropertyChanged(nameof(Dirty), nameof(InitialValue));
            }
        }

        protected object ramValue;
        public override object RAMValue
        {
            get
            {
                return this.ramValue ?? string.Empty;
            }
            set
            {
                if (object.Equals(this.ramValue, value))
                    return;
                this.ramValue = EC_Utils.GetValue(this.DataType, value);
                RaisePropertyChanged(nameof(RAMValue));
            }
        }

        protected object eepValue;
        public override object EEPValue
        {
            get
            {
                return this.eepValue ?? string.Empty;
            }
            set
            {
                if (object.Equals(this.eepValue, value))
                    return;
                // Assigning this property goes through SetValue with its callback on, so it raises
                // a synchronous WriteValue instruction for the owning driver, not just a local
                // change.
                this.SetValue(value);
                RaisePropertyChanged(nameof(Dirty), nameof(EEPValue));
            }
        }

        /// <summary>
        /// Re-entrancy guard: a driver handler that sets EEPValue again during the WriteValue
        /// callback returns early without recursing.
        /// </summary>
        bool IsSettingValue;
        public void SetValue(object newValue, bool callback = true)
        {
            try
            {
                if (!this.IsSettingValue)
                {
                    this.IsSettingValue = true;
                    // The old value is converted as well, so the change test compares like types;
                    // the EEPValue event fires only when the converted values differ.
                    object oldValue = EC_Utils.GetValue(this.DataType, eepValue);
                    newValue = this.eepValue = EC_Utils.GetValue(this.DataType, newValue);
                    if (callback)
                    {
                        InstructionChanged?.Invoke(this, ParameterInstruction.WriteValue, ExecuteMode.Sync);
                    }
                    if (!object.Equals(oldValue, newValue))
                    {
                        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EEPValue"));
                    }
                    this.IsSettingValue = false;
                }
            }
            catch (Exception)
            {
                // Any exception clears the guard so that later calls are not blocked, and it is
                // not rethrown.
                this.IsSettingValue = false;
            }
        }

        object tag;
        [XmlIgnore]
        public object Tag
        {
            get
            {
                return this.tag;
            }
            set
            {
                if (object.Equals(this.tag, value))
                    return;
                this.tag = value;
                RaisePropertyChanged(nameof(Tag));
            }
        }

        public long GetLongValue()
        {
            long value;
            // Returns 0 when the stored value has no integer string form, for example "12.5" or an
            // unset value.
            return long.TryParse(EEPValue.ToString(), out value) ? value : 0;
        }

        /// <summary>
        /// A parameter with no initial value is never dirty. Otherwise the string forms are
        /// compared, so InitialValue 100 and EEPValue 120 are dirty but 100 and "100" are not.
        /// </summary>
        public virtual bool Dirty { get { return InitialValue.ToString() != string.Empty && InitialValue.ToString() != EEPValue.ToString(); } }

        public object ReadRam()
        {
            // The synchronous instruction runs the subscribed driver handler before returning. The
            // raw field is then returned, so the result can be null where the RAMValue getter
            // would give string.Empty.
            this.InstructionChanged?.Invoke(this, ParameterInstruction.ReadRAMValue, ExecuteMode.Sync);
            return this.ramValue;
        }

        public void ReadEEPValue()
        {
            // Queued in Medium mode and returns nothing, so the result arrives later through
            // InitEEPValue.
            this.InstructionChanged?.Invoke(this, ParameterInstruction.ReadEEPValue, ExecuteMode.Medium);
        }

        public object ReadEEPValueSync()
        {
            this.InstructionChanged?.Invoke(this, ParameterInstruction.ReadEEPValue, ExecuteMode.Sync);
            return this.eepValue;
        }

        /// <summary>
        /// With a null argument the current EEP value is written again as it is; otherwise the
        /// value must pass SetValueInner's checks first. The write is issued in Sync mode even if
        /// those checks reject the value.
        /// </summary>
        public void WriteSync(object value = null)
        {
            if (value != null)
                SetValueInner(value, true);
            this.InstructionChanged?.Invoke(this, ParameterInstruction.WriteValue, ExecuteMode.Sync);
        }

        /// <summary>
        /// Same as WriteSync but queued in Low mode. forced bypasses both the unchanged-value skip
        /// and the CanSetValue check.
        /// </summary>
        public void Write(object value = null, bool forced = false)
        {
            if (value != null)
                this.SetValueInner(value, true, forced);
            this.InstructionChanged?.Invoke(this, ParameterInstruction.WriteValue, ExecuteMode.Low);
        }

        protected void SetValueInner(object value, bool check, bool forced = false)
        {
            value = EC_Utils.GetValue(this.DataType, value);
            // Values are compared by string form after conversion, so an unchanged value neither
            // raises an event nor reaches the validity check.
            if (!forced && this.eepValue?.ToString() == (value?.ToString()))
                return;
            // The bool & evaluates both sides, which gives the same result as &&; validation runs
            // only when check is set and forced is not.
            if (!forced & check && !ParameterUtil.CanSetValue(this, value))
                return;
            this.eepValue = value;
            // Unlike SetValue, no instruction is raised here; callers such as Write and WriteSync
            // raise it themselves.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EEPValue"));
        }

        ParameterReadedStatus readedStatus;
        public ParameterReadedStatus ReadedState
        {
            get
            {
                return this.readedStatus;
            }
            set
            {
                if (readedStatus == value)
                    return;
                readedStatus = value;
                RaisePropertyChanged(nameof(ReadedState));
            }
        }

        CommunicationStatus status;
        [XmlIgnore]
        public virtual CommunicationStatus Status
        {
            get
            {
                return this.status;
            }
            set
            {
                if (status == value)
                    return;
                status = value;
                // Enabled is computed from Status, so it is notified along with it.
                RaisePropertyChanged(nameof(Enabled), nameof(Status));
            }
        }
        public bool Enabled { get { return ParameterEnumHelper.IsEnabled(Status); } }

        string remark;
        /// <summary>
        /// 自定义备注
        /// </summary>
        public string Remark
        {
            get
            {
                return this.remark;
            }
            set
            {
                if (string.Equals(remark, value, StringComparison.Ordinal))
                    return;
                remark = value;
                RaisePropertyChanged(nameof(Remark));
            }
        }

        public delegate void InstructionChangedDelegate(Parameter parameter, ParameterInstruction instruction, ExecuteMode mode);
        public event InstructionChangedDelegate InstructionChanged;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isExternal;
        public virtual bool IsExternal
        {
            get { return this.isExternal; }
            set
            {
                if (this.isExternal == value)
                    return;
                this.isExternal = value;
                RaisePropertyChanged(nameof(IsExternal));
            }
        }
        Driver driver;
        public Driver Driver
        {
            get
            {
                return this.driver;
            }
            set
            {
                // Moves the InstructionChanged subscription from the old driver to the new one, so
                // only the current driver receives instructions; setting null just detaches.
                if (object.Equals(this.driver, value))
                    return;
                if (this.driver != null)
                {
                    InstructionChanged -= this.driver.Parameter_InstructionChanged;
                }
                this.driver = value;
                RaisePropertyChanged(nameof(Driver));
                if (this.driver != null)
                {
                    InstructionChanged += this.driver.Parameter_InstructionChanged;
                }
            }
        }
        protected void RaisePropertyChanged(params string[] propertyNames)
        {
            // The handler is copied into a local before the null check so it cannot change between
            // the check and the calls. One event is raised per name, in argument order.
            var pc = this.PropertyChanged;
            if (pc != null)
            {
                foreach (var item in propertyNames)
                {
                    pc(this, new PropertyChangedEventArgs(item));
                }
            }
        }
        ~Parameter()
        {
            if (this.Driver != null)
            {
                this.InstructionChanged -= this.Driver.Parameter_InstructionChanged;
            }
        }

        public override IParameter FromXmlNode2(XmlNode root)
        {
            base.FromXmlNode2(root);
            // A parameter loaded from XML is treated as fully read and as not external.
            this.ReadedState = ParameterReadedStatus.AllReaded;
            this.IsExternal = false;
            return this;
        }

    }
}
