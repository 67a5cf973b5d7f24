/*
 * Holds one slave parameter and maps its P-number and EtherCAT index onto IParameter. Each value
 * setter converts its input through EC_Utils.GetValue with DataType. ReadValue loads EEPValue over
 * SDO and keeps the first value read as InitialValue. WriteValue sends EEPValue only when it
 * differs from InitialValue and then moves InitialValue to it. Simulated instances skip the bus
 * and use DEFValue.
 */
using System;
using System.Data;
using System.Runtime.Serialization;
using System.Text;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 从站参数信息
    /// </summary>
    [DataContract(Name = "SdoInfo", Namespace = "Bravevia.IMotion.Servo")]
    public class SdoInfo : IParameter
    {
        /// <summary>
        /// 获取从站实例
        /// </summary>
        public EC_Slave Slave { get; }

        /// <summary>
        /// 模拟Flag
        /// </summary>
        public bool Simu { get; }
        /// <summary>
        /// The Index and SubIndex setters discard their input; identity always comes from ECIndex
        /// and ECSubIndex.
        /// </summary>
        public override int Index { get => ECIndex; set { } }
        public override int SubIndex { get => ECSubIndex; set { } }
        /// <summary>
        /// With PrIndex 1, PrSubIndex 5, ECIndex 0x3001 and ECSubIndex 5, this gives
        /// "P01.05(3001:05h)".
        /// </summary>
        public override string Address { get => $"P{PrIndex:D2}.{PrSubIndex:D2}({ECIndex:X4}:{ECSubIndex:X2}h)"; set { } }
        object initialValue;
        public override object InitialValue
        {
            get => initialValue;
            set => initialValue = EC_Utils.GetValue(DataType, value);
        }
        /// <summary>
        /// RAMValue has no storage of its own; reads and writes go to EEPValue.
        /// </summary>
        public override object RAMValue { get => EEPValue; set => EEPValue = value; }
        object eepValue;
        public override object EEPValue
        {
            get => eepValue;
            set => eepValue = EC_Utils.GetValue(DataType, value);
        }
        object defValue;
        public override object DEFValue
        {
            get => defValue;
            set => defValue = EC_Utils.GetValue(DataType, value);
        }
        object maxValue;
        public override object MaxValue
        {
            get => maxValue;
            set => maxValue = EC_Utils.GetValue(DataType, value);
        }
        object minValue;
        public override object MinValue
        {
            get => minValue;
            set => minValue = EC_Utils.GetValue(DataType, value);
        }

        /// <summary>
        /// 初始化从站参数模拟实例
        /// </summary>
        public SdoInfo() { Simu = true; }

        /// <summary>
        /// 初始化从站参数实例
        /// </summary>
        /// <param name="slave">从站</param>
        /// <param name="simu">模拟Flag</param>
        /// <param name="config">从站参数配置信息</param>
        public SdoInfo(EC_Slave slave, bool simu, ParameterConfigItem config)
        {
            Slave = slave;
            Simu = simu;
            Axis = (byte)config.Axis;
            PrIndex = (byte)config.PrIndex;
            PrSubIndex = (byte)config.PrSubIndex;
            ECIndex = (ushort)config.ECIndex;
            ECSubIndex = (byte)config.ECSubIndex;

            Name = (config.Names?.Length > 0) ? config.Names[0] : null;
            Description = (config.Descriptions?.Length > 0) ? config.Descriptions[0] : null;
            Unit = (config.Units?.Length > 0) ? config.Units[0] : null;

            Attribute = config.Attribute;
            // DataType is set before the value properties because their setters convert through
            // it.
            DataType = config.DataType;
            DataLength = config.DataLength;
            DEFValue = config.DEFValue;
            MaxValue = config.MaxValue;
            MinValue = config.MinValue;
            // Simulated parameters start at the default. Real ones stay null until ReadValue fills
            // them.
            InitialValue = EEPValue = Simu ? DEFValue : null;
        }

        /// <summary>
        /// 读取参数值
        /// </summary>
        public bool ReadValue()
        {
            if (Simu)
            {
                // Only missing values are filled, so edits made to a simulated parameter survive a
                // later read.
                EEPValue = EEPValue ?? DEFValue;
                InitialValue = InitialValue ?? EEPValue;
                return true;
            }
            // Four bytes are always read and converted, whatever DataLength says.
            int length = 4;
            var bytes = new byte[length];
            if (SOEMHelper.SDOread(Slave, (ushort)ECIndex, (byte)ECSubIndex, false, length, bytes))
            {
                EEPValue = EC_Utils.GetValue(DataType, bytes, length);
                // InitialValue is set only if still null, so it keeps the first value read as the
                // baseline for WriteValue.
                InitialValue = InitialValue ?? EEPValue;
                return true;
            }
            LogHelper.Info($"Error:ReadValue|{Slave.Address}|{ECIndex:X4}:{ECSubIndex:X2}h");
            return false;
        }

        /// <summary>
        /// 写入参数值
        /// </summary>
        public bool WriteValue()
        {
            int value;
            // The value must parse as an int. For example, "1.5" returns false without writing.
            if (EEPValue == null || !int.TryParse(EEPValue.ToString(), out value)) { return false; }
            // An unchanged value skips the bus but still counts as a successful write.
            if (Simu || Equals(EEPValue, initialValue))
            {
                InitialValue = EEPValue;
                return true;
            }
            // BitConverter gives four bytes in platform byte order; DataLength decides how many
            // the SDO write sends.
            var bytes = BitConverter.GetBytes(value);
            if (SOEMHelper.SDOwrite(Slave, (ushort)ECIndex, (byte)ECSubIndex, false, DataLength, bytes))
            {
                InitialValue = EEPValue;
                return true;
            }
            LogHelper.Info($"Error:WriteValue|{Slave.Address}|{ECIndex:X4}:{ECSubIndex:X2}h|{EEPValue}");
            return false;
        }

        /// <summary>
        /// 克隆参数信息
        /// </summary>
        public override IParameter Clone()
        {
            // The parameterless constructor makes the copy simulated with no Slave. The copy's
            // InitialValue is this EEPValue, so the copy starts with no pending change.
            return new SdoInfo
            {
                Axis = Axis,
                PrIndex = (byte)PrIndex,
                PrSubIndex = (byte)PrSubIndex,
                ECIndex = (ushort)ECIndex,
                ECSubIndex = (byte)ECSubIndex,
                Name = Name,
                Description = Description,
                Unit = Unit,

                Attribute = Attribute,
                DataType = DataType,
                DataLength = DataLength,
                DEFValue = DEFValue,
                MaxValue = MaxValue,
                MinValue = MinValue,

                InitialValue = EEPValue,
                EEPValue = EEPValue,
            };
        }
    }
}
