/*
 * Describes a parameter addressed by an EtherCAT object index and subindex. It is filled first
 * from a config item and then from a ParameterInfo. Index and SubIndex mirror ECIndex and
 * ECSubIndex, and their setters raise notifications for every property computed from them.
 * ReadedState flags track which attributes have been obtained.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    [DataContract(Name = "EtherCATParameter")]
    public class EtherCATParameter : Parameter
    {
        public EtherCATParameter()
        {
        }

        public EtherCATParameter(EtherCATParameterConfigItem config) : base(config)
        {
            ECIndex = config.ECIndex;
            ECSubIndex = config.ECSubIndex;
            // Entries longer than four bytes are flagged at once as having their property and
            // default value read, with no limits or default taken from a ParameterInfo.
            if (config.DataLength > 4)
            {
                ReadedState |= ParameterReadedStatus.PropertyReaded;
                ReadedState |= ParameterReadedStatus.DefValueReaded;
            }
        }

        public override int GetHashCode()
        {
            // Packs bit 30 as a marker, Axis from bit 24, Index from bit 8 and SubIndex in the low
            // byte; e.g. Axis 1, Index 0x6040, SubIndex 0 gives 0x41604000.
            return 1 << 30 | Axis << 3 * 8 | Index << 1 * 8 | SubIndex;
        }

        public override void InitPropertyInfo(ParameterInfo parameter)
        {
            Status = (CommunicationStatus) parameter.Status;
            // Status is copied even when disabled, but limits, default and attribute are copied
            // only for enabled parameters; Max and Min are converted through DataType before
            // widening to long.
            if (Enabled)
            {
                Max = Convert.ToInt64(EC_Utils.GetValue(DataType, parameter.MaxValue));
                Min = Convert.ToInt64(EC_Utils.GetValue(DataType, parameter.MinValue));
                DEFValue = parameter.DEFValue;
                Attribute = parameter.Attribute;
                ReadedState |= ParameterReadedStatus.PropertyReaded;
                ReadedState |= ParameterReadedStatus.DefValueReaded;
            }
        }

        /// <summary>
        /// A non-negative PrIndex takes precedence; otherwise the EtherCAT index is used.
        /// </summary>
        public override int Assortment => PrIndex >= 0 ? PrIndex : ECIndex;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int ecIndex;

        public override int ECIndex
        {
            get => ecIndex;
            set
            {
                // Equal values return early, so no notification is raised; Assortment and Index
                // are notified too because both are computed from this field.
                if (ecIndex == value) return;
                ecIndex = value;
                RaisePropertyChanged(nameof(Assortment));
                RaisePropertyChanged(nameof(Index));
                RaisePropertyChanged(nameof(ECIndex));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int ecSubIndex;

        public override int ECSubIndex
        {
            get => ecSubIndex;
            set
            {
                if (ecSubIndex == value) return;
                ecSubIndex = value;
                RaisePropertyChanged(nameof(SubIndex));
                RaisePropertyChanged(nameof(ECSubIndex));
            }
        }

        public override int Index => ECIndex;

        public override int SubIndex => ECSubIndex;

        public override ParameterType Type => ParameterType.Object;

        private string format;

        public override string Format
        {
            // When no format has been set, the default shows format arguments 2 and 3 as four- and
            // two-digit uppercase hex followed by h.
            get => format ?? "{2:X4}:{3:X2}h";
            set
            {
                if (string.Equals(format, value, StringComparison.Ordinal)) return;
                format = value;
                RaisePropertyChanged(nameof(Format));
            }
        }
    }
}
