/*
 * Defines the request frames sent to the drive and the reply frames decoded from it. Each request
 * class passes its command code, and an axis byte when the command targets one axis, to
 * ProtocolBaseTx. Requests that carry data override Write and append the data field with
 * BinaryWriter, so the order of the writes is the wire layout. Fixed-length replies are sequential
 * classes packed to 1 byte, so their field order and sizes give the payload layout. Variable
 * replies derive from PayloadRx and parse in Read, often taking the remaining bytes with ReadRest
 * and slicing them into 16- or 32-bit values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Data
{
    // 各请求的发送帧：数据域按构造参数与字段的顺序写入

    public class ReadDriveSoftVersionTx : ProtocolBaseTx { public ReadDriveSoftVersionTx() : base(CommandCode.ReadDriveSoftVersion) { } }
    /// <summary>
    /// These requests are built without an axis argument and add no data field of their own.
    /// </summary>
    public class ReadDriveModelDataTx : ProtocolBaseTx { public ReadDriveModelDataTx() : base(CommandCode.ReadDriveModelData) { } }
    public class ReadRegisterInfoTx : ProtocolBaseTx { public ReadRegisterInfoTx() : base(CommandCode.ReadRegisterInfo) { } }
    public class ReadWaveDataTx : ProtocolBaseTx { public ReadWaveDataTx() : base(CommandCode.ReadWaveData) { } }
    public class PrintTx : ProtocolBaseTx { public PrintTx() : base(CommandCode.Print) { } }
    /// <summary>
    /// From here to ReadAlarmHistoryTx each request also names the target axis, still with no data
    /// of its own.
    /// </summary>
    public class ReadAxisAddressTx : ProtocolBaseTx { public ReadAxisAddressTx(byte axis) : base(CommandCode.ReadAxisAddress, axis) { } }
    public class ReadMotorModelTx : ProtocolBaseTx { public ReadMotorModelTx(byte axis) : base(CommandCode.ReadMotorModel, axis) { } }
    public class ReadBaseValueTx : ProtocolBaseTx { public ReadBaseValueTx(byte axis) : base(CommandCode.ReadBaseValue, axis) { } }
    public class ReadServoStatusTx : ProtocolBaseTx { public ReadServoStatusTx(byte axis) : base(CommandCode.ReadServoStatus, axis) { } }
    public class ReadStatusInputOutputTx : ProtocolBaseTx { public ReadStatusInputOutputTx(byte axis) : base(CommandCode.ReadStatusInputOutput, axis) { } }
    public class ReadTrialRunStateTx : ProtocolBaseTx { public ReadTrialRunStateTx(byte axis) : base(CommandCode.ReadTrialRunState, axis) { } }
    public class ReadAlarmTx : ProtocolBaseTx { public ReadAlarmTx(byte axis) : base(CommandCode.ReadAlarm, axis) { } }
    public class ReadAlarmHistoryTx : ProtocolBaseTx { public ReadAlarmHistoryTx(byte axis) : base(CommandCode.ReadAlarmHistory, axis) { } }

    public class SendFirmwareFrameTx : ProtocolBaseTx
    {
        /// <summary>
        /// The one-byte Type goes first, then only the first Length bytes of Data. Data must not be
        /// null, and Length must lie between 0 and Data.Length or BinaryWriter throws. A 256-byte
        /// Data with Length 100 sends 101 bytes.
        /// </summary>
        public byte Type; public byte[] Data; public int Length;
        public SendFirmwareFrameTx(byte type, byte[] data, int length) : base(CommandCode.SendFirmwareFrame) { Type = type; Data = data; Length = length; }
        protected override void Write(BinaryWriter w) { w.Write(Type); w.Write(Data, 0, Length); }
    }

    public class ResetSoftwareTx : ProtocolBaseTx
    {
        public bool IsBootMode;
        public ResetSoftwareTx(bool isBootMode) : base(CommandCode.ResetSoftware) => IsBootMode = isBootMode;
        /// <summary>
        /// BinaryWriter writes a bool as one byte: 1 for boot mode, 0 otherwise.
        /// </summary>
        protected override void Write(BinaryWriter w) => w.Write(IsBootMode);
    }

    public class WriteAlarmMasksTx : ProtocolBaseTx
    {
        /// <summary>
        /// Starts as an empty array, so a frame sent without setting Data carries no mask bytes.
        /// </summary>
        public byte[] Data = new byte[0];
        public WriteAlarmMasksTx(byte axis) : base(CommandCode.WriteAlarmMasks, axis) { }
        protected override void Write(BinaryWriter w) => w.Write(Data);
    }

    public class MotorSnTx : ProtocolBaseTx
    {
        public MotorSn MotorSn;
        public MotorSnTx(byte axis, MotorSn motorSn) : base(CommandCode.WriteMotorSn, axis) => MotorSn = motorSn;
        /// <summary>
        /// The order of these writes is the payload layout. The model goes through WriteAscii with
        /// width 32, then year, month and number, then the eight constants, then pole pairs, angle,
        /// set speed and thermal time constant. Each value's width follows the static type
        /// BinaryWriter sees.
        /// </summary>
        protected override void Write(BinaryWriter w)
        {
            var p = MotorSn;
            WriteAscii(w, p.Model, 32);
            w.Write(p.Year); w.Write(p.Month); w.Write(p.Number);
            // All eight values share this array's inferred element type, and that type decides how
            // many bytes each one takes, not the declared types in MotorSn.
            foreach (var v in new[] { p.MaxSpeedx1_2, p.Current, p.Torque, p.MaxTorque, p.Inertia, p.Bemf, p.Resistance, p.Inductance })
            {
                w.Write(v);
            }
            w.Write(p.PolsePairs); w.Write(p.Angle); w.Write(p.SetSpeed); w.Write(p.HotTimeConstant);
        }
    }

    public class DriverSnTx : ProtocolBaseTx
    {
        public DriverSn DriverSn;
        public DriverSnTx(DriverSn driverSn) : base(CommandCode.WriteDriverSn) => DriverSn = driverSn;
        protected override void Write(BinaryWriter w)
        {
            // The model is always sent as exactly 32 bytes because it is copied into a zeroed
            // buffer. A 10-byte model gains 22 zero bytes, a 40-byte model is cut to its first 32,
            // and a null model gives 32 zeros.
            var model = new byte[32];
            System.Array.Copy(DriverSn.DriverModel ?? new byte[0], model, System.Math.Min(32, DriverSn.DriverModel?.Length ?? 0));
            // Month, make number, number and step follow in this order, with widths taken from the
            // DriverSn member types.
            w.Write(model); w.Write(DriverSn.Month); w.Write(DriverSn.MakeNumber); w.Write(DriverSn.Number); w.Write(DriverSn.Step);
        }
    }

    public class WriteRegisterInfoTx : ProtocolBaseTx
    {
        public byte[] Code; public byte Step;
        public WriteRegisterInfoTx(byte[] code, byte step) : base(CommandCode.WriteRegisterInfo) { Code = code; Step = step; }
        /// <summary>
        /// The whole Code array is written before Step, so the length of Code decides where Step
        /// lands. A null Code makes BinaryWriter throw.
        /// </summary>
        protected override void Write(BinaryWriter w) { w.Write(Code); w.Write(Step); }
    }

    public class WriteAxisAddressTx : ProtocolBaseTx
    {
        public short Address;
        public WriteAxisAddressTx(byte axis, short address) : base(CommandCode.WriteAxisAddress, axis) => Address = address;
        /// <summary>
        /// BinaryWriter writes the short as two bytes, little-endian.
        /// </summary>
        protected override void Write(BinaryWriter w) => w.Write(Address);
    }

    public class WriteGantryAxisTx : ProtocolBaseTx
    {
        public GantryConfig Gantry;
        public WriteGantryAxisTx(GantryConfig gantry) : base(CommandCode.WriteGantryAxisConfig) => Gantry = gantry;
    }

    public class SetTrialRunParamTx : ProtocolBaseTx
    {
        public byte Number; public int Value;
        public SetTrialRunParamTx(byte axis) : base(CommandCode.SetTrialRunParam, axis) { }
        /// <summary>
        /// The constructor sets neither Number nor Value, so callers assign both before sending,
        /// otherwise zeros go out. The field is one byte followed by a 4-byte little-endian int, 5
        /// bytes in all.
        /// </summary>
        protected override void Write(BinaryWriter w) { w.Write(Number); w.Write(Value); }
    }

    public class SetTrialRunOperateTx : ProtocolBaseTx
    {
        public byte Command;
        public SetTrialRunOperateTx(byte axis, byte command) : base(CommandCode.SetTrialRunOperate, axis) => Command = command;
        protected override void Write(BinaryWriter w) => w.Write(Command);
    }

    public class SetTrialRunWindowStateTx : ProtocolBaseTx
    {
        public bool Open;
        public SetTrialRunWindowStateTx(bool open) : base(CommandCode.SetTrialRunWindowState) => Open = open;
        /// <summary>
        /// One byte: 1 when Open is true, 0 otherwise.
        /// </summary>
        protected override void Write(BinaryWriter w) => w.Write(Open);
    }

    /// <summary>
    /// 带大类、小类的请求
    /// </summary>
    public abstract class IndexProtocolTx : ProtocolBaseTx
    {
        public byte Assortment; public byte No;
        protected IndexProtocolTx(CommandCode commandCode, byte axis, byte assortment, byte no) : base(commandCode, axis) { Assortment = assortment; No = no; }
        /// <summary>
        /// Assortment is written before No. A subclass that adds data calls base.Write first, so
        /// this pair always leads the field.
        /// </summary>
        protected override void Write(BinaryWriter w) { w.Write(Assortment); w.Write(No); }
    }

    /// <summary>
    /// These four read requests carry only the two index bytes.
    /// </summary>
    public class ReadGainParamsTx : IndexProtocolTx { public ReadGainParamsTx(byte axis, byte assortment, byte no) : base(CommandCode.GainReadParams, axis, assortment, no) { } }
    public class ReadParametersRAMValueTx : IndexProtocolTx { public ReadParametersRAMValueTx(byte axis, byte assortment, byte no) : base(CommandCode.ReadParameterRAMValue, axis, assortment, no) { } }
    public class ReadParameterEEPValueTx : IndexProtocolTx { public ReadParameterEEPValueTx(byte axis, byte assortment, byte no) : base(CommandCode.ReadParameterEEPValue, axis, assortment, no) { } }
    public class ReadParameterPropertyTx : IndexProtocolTx { public ReadParameterPropertyTx(byte axis, byte assortment, byte no) : base(CommandCode.ReadParameterProperty, axis, assortment, no) { } }

    public class WriteParameterValueTx : IndexProtocolTx
    {
        public int Value;
        /// <summary>
        /// The constructor's index and subIndex become Assortment and No. The field is therefore
        /// index, subIndex, then the 4-byte value: six bytes in all.
        /// </summary>
        public WriteParameterValueTx(byte axis, byte index, byte subIndex, int value) : base(CommandCode.WriteParameterValue, axis, index, subIndex) => Value = value;
        protected override void Write(BinaryWriter w) { base.Write(w); w.Write(Value); }
    }

    public class ReadGainFftDataTx : ProtocolBaseTx
    {
        public byte DataType; public short Offset; public short Count;
        public ReadGainFftDataTx(byte axis, byte dataType, short offset, short count) : base(CommandCode.GainReadFftData, axis) { DataType = dataType; Offset = offset; Count = count; }
        /// <summary>
        /// One data-type byte, then the 16-bit offset and the 16-bit count: five bytes.
        /// </summary>
        protected override void Write(BinaryWriter w) { w.Write(DataType); w.Write(Offset); w.Write(Count); }
    }

    public class ReadMechanicalAnalysisDataTx : ProtocolBaseTx
    {
        public ushort Index; public ushort Length;
        public ReadMechanicalAnalysisDataTx(byte axis, ushort index, ushort length) : base(CommandCode.ReadMechanicalAnalysisData, axis) { Index = index; Length = length; }
        /// <summary>
        /// Two 16-bit little-endian values, Index first, then Length.
        /// </summary>
        protected override void Write(BinaryWriter w) { w.Write(Index); w.Write(Length); }
    }

    public class WriteMechanicalAnalysisDataTx : ProtocolBaseTx
    {
        public ushort Index; public ushort Length; public byte[] Data;
        public WriteMechanicalAnalysisDataTx(byte axis, ushort index, ushort length, byte[] data) : base(CommandCode.WriteMechanicalAnalysisData, axis) { Index = index; Length = length; Data = data; }
        /// <summary>
        /// Length is written as given, followed by every byte of Data. A null Data throws when the
        /// frame is written.
        /// </summary>
        protected override void Write(BinaryWriter w) { w.Write(Index); w.Write(Length); w.Write(Data); }
    }

    public class MechanicalAnalysisTx : ProtocolBaseTx
    {
        public byte Run; public byte Direction;
        public MechanicalAnalysisTx(byte axis, byte run, byte direction) : base(CommandCode.MechanicalAnalysis, axis) { Run = run; Direction = direction; }
        protected override void Write(BinaryWriter w) { w.Write(Run); w.Write(Direction); }
    }

    public class MechanicalAnalysisSettingTx : ProtocolBaseTx
    {
        public byte Mode; public ushort Amplitude; public byte Count; public ushort Circle; public byte PickTime;
        public MechanicalAnalysisSettingTx(byte axis, byte mode, ushort amplitude, byte count, ushort circle, byte pickTime) : base(CommandCode.MechanicalAnalysisSetting, axis)
        {
            Mode = mode; Amplitude = amplitude; Count = count; Circle = circle; PickTime = pickTime;
        }
        /// <summary>
        /// Widths follow the field types (byte, ushort, byte, ushort, byte), 7 bytes in all.
        /// </summary>
        protected override void Write(BinaryWriter w) { w.Write(Mode); w.Write(Amplitude); w.Write(Count); w.Write(Circle); w.Write(PickTime); }
    }

    /// <summary>
    /// 数据域为一个操作字节的请求
    /// </summary>
    public abstract class OperateProtocolTx : ProtocolBaseTx
    {
        public byte Cmd;
        /// <summary>
        /// cmd defaults to 0, so a subclass that passes none, such as MotorParamStudyTx, sends a
        /// single zero byte.
        /// </summary>
        protected OperateProtocolTx(CommandCode commandCode, byte axis, byte cmd = 0) : base(commandCode, axis) => Cmd = cmd;
        protected override void Write(BinaryWriter w) => w.Write(Cmd);
    }

    public class ResetEncoderTx : OperateProtocolTx { public ResetEncoderTx(byte axis, byte step) : base(CommandCode.ResetEncoder, axis, step) { } }
    public class ZeroingEncoderTx : OperateProtocolTx { public ZeroingEncoderTx(byte axis, byte flag) : base(CommandCode.ZeroingEncoder, axis, flag) { } }
    public class MotorAutoSettingTx : OperateProtocolTx { public MotorAutoSettingTx(byte axis, byte operate) : base(CommandCode.MotorAutoSetting, axis, operate) { } }
    public class MotorPolarPosTx : OperateProtocolTx { public MotorPolarPosTx(byte axis, byte operate) : base(CommandCode.MotorPolarPos, axis, operate) { } }
    public class MotorParamStudyTx : OperateProtocolTx { public MotorParamStudyTx(byte axis) : base(CommandCode.MotorParamStudy, axis) { } }
    public class InstSincalibTx : OperateProtocolTx { public InstSincalibTx(byte axis, byte operate) : base(CommandCode.InstSincalib, axis, operate) { } }

    public class ParamReadAddrTx : ProtocolBaseTx
    {
        public byte Type; public uint Address;
        public ParamReadAddrTx(byte type, uint address) : base(CommandCode.ParamReadAddr) { Type = type; Address = address; }
        /// <summary>
        /// One type byte, then the 4-byte little-endian address.
        /// </summary>
        protected override void Write(BinaryWriter w) { w.Write(Type); w.Write(Address); }
    }

    public class ParamWriteAddrTx : ProtocolBaseTx
    {
        public byte Type; public uint Address; public int Value;
        public ParamWriteAddrTx(byte type, uint address, int value) : base(CommandCode.ParamWriteAddr) { Type = type; Address = address; Value = value; }
        /// <summary>
        /// Type, address, then a 4-byte signed value: 9 bytes.
        /// </summary>
        protected override void Write(BinaryWriter w) { w.Write(Type); w.Write(Address); w.Write(Value); }
    }

    /// <summary>
    /// 动作、周期和4个采样地址（地址、位数），空位写0
    /// </summary>
    public class WaveOperateTx : ProtocolBaseTx
    {
        /// <summary>
        /// Four slots by default, and slots left unset stay null. The loop writes as many entries
        /// as the array holds, so replacing it with a longer or shorter array changes the frame
        /// length.
        /// </summary>
        public byte Action; public byte Period; public WaveAddress[] Addresses = new WaveAddress[4];
        public WaveOperateTx() : base(CommandCode.WaveOperate) { }
        protected override void Write(BinaryWriter w)
        {
            w.Write(Action); w.Write(Period);
            foreach (var a in Addresses)
            {
                // A null slot writes 0 for both fields. The constant 0 takes the type of the
                // member it stands in for, so an empty slot has the same width as a filled one.
                w.Write(a?.Address ?? 0); w.Write(a?.DataBit ?? 0);
            }
        }
    }

    public class WriteWaveTriggerTx : ProtocolBaseTx
    {
        public WaveTrigger TriggerCondition;
        public WriteWaveTriggerTx() : base(CommandCode.WriteWaveTrigger) { }
        protected override void Write(BinaryWriter w)
        {
            // A missing trigger condition is replaced by a default WaveTrigger, so the frame still
            // has its full layout.
            var t = TriggerCondition ?? new WaveTrigger();
            w.Write(t.Position); w.Write(t.Single); w.Write(t.Condition);
            foreach (var p in new[] { t.TriggerA, t.TriggerB })
            {
                // Each trigger writes five fields: address, data bits, filter, level and slope. A
                // null trigger writes zeros of the same widths, which keeps TriggerB at a fixed
                // offset.
                w.Write(p?.Address ?? 0); w.Write(p?.DataBits ?? 0); w.Write(p?.Filter ?? 0); w.Write(p?.Level ?? 0); w.Write(p?.Slope ?? 0);
            }
        }
    }

    public class ReadObjectValueTx : ProtocolBaseTx
    {
        public ObjectIndex Info;
        public ReadObjectValueTx(byte axis) : base(CommandCode.ReadObjectValue, axis) { }
        /// <summary>
        /// The constructor leaves Info at its default, so callers assign it to pick the object.
        /// Index is written before SubIndex.
        /// </summary>
        protected override void Write(BinaryWriter w) { w.Write(Info.Index); w.Write(Info.SubIndex); }
    }

    public class WriteObjectValueTx : ProtocolBaseTx
    {
        public short Index; public byte SubIndex; public int Value;
        public WriteObjectValueTx(byte axis, short index, byte subIndex, int value) : base(CommandCode.WriteObjectValue, axis) { Index = index; SubIndex = subIndex; Value = value; }
        /// <summary>
        /// A 16-bit little-endian index, one sub-index byte, then the 4-byte value.
        /// </summary>
        protected override void Write(BinaryWriter w) { w.Write(Index); w.Write(SubIndex); w.Write(Value); }
    }

    // 各请求的接收帧：定长的用内存布局，其余自行解析

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ReadDriverSoftBootVerRx : ProtocolBaseRx { public byte High, Low; }

    /// <summary>
    /// Pack = 1 removes padding, so field order and sizes give the reply byte for byte. This one is
    /// four bytes: the two DSP version bytes, then the two FPGA version bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ReadLowDriverSoftNotBootVerRx : ProtocolBaseRx { public byte DspHigh, DspLow, FpgaHigh, FpgaLow; }

    /// <summary>
    /// Six bytes: each version gains a third debug byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ReadDriverSoftNonBootVerRx : ProtocolBaseRx { public byte DspHigh, DspLow, DspDbg, FpgaHigh, FpgaLow, FpgaDbg; }

    /// <summary>
    /// This reply and the next two share Int32ProtocolRx and declare nothing of their own.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ReadParametersRAMValueRx : Int32ProtocolRx { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ReadParameterEEPValueRx : Int32ProtocolRx { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ParamReadAddrRx : Int32ProtocolRx { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ReadParameterPropertyRx : ProtocolBaseRx { public ParameterProperty Value; }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ReadTrialRunStateRx : ProtocolBaseRx { public TrialRunState State; }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class MechanicalAnalysisRx : ProtocolBaseRx { public byte Flag; }

    /// <summary>
    /// These two replies declare no fields of their own.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class MechanicalAnalysisSettingRx : ProtocolBaseRx { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class WriteMechanicalAnalysisDataRx : ProtocolBaseRx { }

    public class ReadAxisAddressRx : PayloadRx
    {
        public AxisAddress AxisAddress;
        /// <summary>
        /// The address is read as a 4-byte unsigned little-endian value.
        /// </summary>
        protected override void Read(BinaryReader r) => AxisAddress = new AxisAddress { Address = r.ReadUInt32() };
    }

    /// <summary>
    /// 型号32字节ASCII，序列号16字节ASCII
    /// </summary>
    public class ReadDriveModelDataRx : PayloadRx
    {
        public DriverModel DriveModel;
        /// <summary>
        /// Reads happen in order, so the serial number starts right after the 32-byte model.
        /// </summary>
        protected override void Read(BinaryReader r) => DriveModel = new DriverModel { Model = ReadAscii(r, 32), SeriesNo = ReadAscii(r, 16) };
    }

    public class ReadMotorModelRx : PayloadRx
    {
        public MotorModel MotorModel;
        /// <summary>
        /// Only the 32-byte model string is read from the payload.
        /// </summary>
        protected override void Read(BinaryReader r) => MotorModel = new MotorModel { WiseModel = ReadAscii(r, 32) };
    }

    public class ReadRegisterInfoRx : PayloadRx
    {
        public RegisterInfo RegisterInfo;
        /// <summary>
        /// Two ushort counters come first, then the 32-byte company text, 36 bytes in all. The
        /// ushorts are widened into the int properties.
        /// </summary>
        protected override void Read(BinaryReader r) => RegisterInfo = new RegisterInfo { Count = r.ReadUInt16(), Remain = r.ReadUInt16(), Company = ReadAscii(r, 32) };
    }

    public class GantryAxisConfigRx : PayloadRx
    {
        public GantryConfig Value;
        protected override void Read(BinaryReader r) => Value = new GantryConfig();
    }

    public class ReadBaseValueRx : PayloadRx
    {
        public BaseValue Info;
        protected override void Read(BinaryReader r) => Info = new BaseValue();
    }

    /// <summary>
    /// 屏蔽位：每位一个报警码
    /// </summary>
    public class ReadAlarmMasksRx : PayloadRx
    {
        public byte[] Data;
        protected override void Read(BinaryReader r) => Data = ReadRest(r);
        /// <summary>
        /// Result entry n comes from bit n % 8 of byte n / 8, lowest bit first, so Data {0x05,
        /// 0x80} gives {0, 2, 15}. A null Data returns null, and an empty Data returns an empty
        /// array.
        /// </summary>
        public int[] GetAlarmMasks() => Data == null ? null : Enumerable.Range(0, Data.Length * 8).Where(n => (Data[n / 8] >> (n % 8) & 1) != 0).ToArray();
    }

    /// <summary>
    /// 状态字（int），标志字节：bit0 BOOT模式，bit1 外部伺服ON
    /// </summary>
    public class ServoStatusRx : PayloadRx
    {
        public ServoStatus Status;
        protected override void Read(BinaryReader r)
        {
            var status = r.ReadInt32();
            var flags = r.ReadByte();
            // The status is a 4-byte int followed by one flag byte. Flags 0x03 set both
            // properties, and 0x02 sets only IsExternalServoOn.
            Status = new ServoStatus { Status = status, IsBoot = (flags & 1) != 0, IsExternalServoOn = (flags & 2) != 0 };
        }
    }

    /// <summary>
    /// 负载率、再生负载率、母线电压、温度，单位0.1
    /// </summary>
    public class ReadDriverLVTRx : PayloadRx
    {
        public DriverLVT Value;
        /// <summary>
        /// Each value is a signed 16-bit count of tenths: raw 253 becomes 25.3, and raw -5 becomes
        /// -0.5.
        /// </summary>
        protected override void Read(BinaryReader r) => Value = new DriverLVT
        {
            LoadRate = r.ReadInt16() / 10.0,
            RebirthLoadRate = r.ReadInt16() / 10.0,
            SupplyVoltage = r.ReadInt16() / 10.0,
            DriverTemperature = r.ReadInt16() / 10.0,
        };
    }

    public class ReadDriverDeviationRx : PayloadRx
    {
        public DriverDeviation Value;
        /// <summary>
        /// Two 4-byte signed offsets, command position first.
        /// </summary>
        protected override void Read(BinaryReader r) => Value = new DriverDeviation { CommandPositionOffset = r.ReadInt32(), EncoderPositionOffset = r.ReadInt32() };
    }

    public class PortInfoRx : PayloadRx
    {
        public PortInfo Value;
        /// <summary>
        /// Physical first, then logical, each a 4-byte unsigned value.
        /// </summary>
        protected override void Read(BinaryReader r) => Value = new PortInfo { Physical = r.ReadUInt32(), Logical = r.ReadUInt32() };
    }

    public class ReadStatusInputOutputRx : PayloadRx
    {
        public StatusInputOutput StatusInputOutput;
        protected override void Read(BinaryReader r)
        {
            // The remaining bytes are taken in pairs as 16-bit values, in machine byte order
            // through BitConverter. With 5 bytes, two values are made and the odd byte is dropped.
            var bytes = ReadRest(r);
            StatusInputOutput = new StatusInputOutput { Warnings = Enumerable.Range(0, bytes.Length / 2).Select(n => (int)System.BitConverter.ToUInt16(bytes, n * 2)).ToArray() };
        }
    }

    /// <summary>
    /// 两路电压，单位0.01V
    /// </summary>
    public class ReadAnalogInputVoltageRx : PayloadRx
    {
        public AnalogInputVoltage Value;
        /// <summary>
        /// The values are raw hundredths: -1250 becomes -12.5 V.
        /// </summary>
        protected override void Read(BinaryReader r) => Value = new AnalogInputVoltage { InputValue1 = r.ReadInt16() / 100.0, InputValue2 = r.ReadInt16() / 100.0 };
    }

    public class ReadExternalGratingRx : PayloadRx
    {
        public ExternalGrating Value;
        protected override void Read(BinaryReader r) => Value = new ExternalGrating();
    }

    public class ReadEncoderRx : PayloadRx
    {
        public AbsoluteEncoder Value;
        /// <summary>
        /// Lap and multi-turn are 4-byte signed ints, followed by one status byte: nine bytes.
        /// </summary>
        protected override void Read(BinaryReader r) => Value = new AbsoluteEncoder { Lap = r.ReadInt32(), MultiTurn = r.ReadInt32(), Status = r.ReadByte() };
    }

    public class ReadInnerDataDsRx : PayloadRx
    {
        public InnerDataDS Value;
        /// <summary>
        /// Temperature and angle are signed tenths, so 375 becomes 37.5. A 4-byte single-turn value
        /// and a sign byte follow.
        /// </summary>
        protected override void Read(BinaryReader r) => Value = new InnerDataDS
        {
            MotorTemperature = r.ReadInt16() / 10.0,
            CurrentAngle = r.ReadInt16() / 10.0,
            SingleCircleData = r.ReadInt32(),
            SignState = r.ReadByte(),
        };
    }

    /// <summary>
    /// FFT分段数据：状态（1：完成）、起点、终点（不含）、各点值
    /// </summary>
    public class GainFftData
    {
        public byte Status;
        public short Start;
        public short End;
        public int[] Data;
    }

    public class ReadGainFftDataRx : PayloadRx
    {
        public GainFftData Value;
        protected override void Read(BinaryReader r)
        {
            // Five header bytes come first, so the points start at payload offset 5.
            Value = new GainFftData { Status = r.ReadByte(), Start = r.ReadInt16(), End = r.ReadInt16() };
            var bytes = ReadRest(r);
            // The rest is split into 4-byte ints. Fourteen remaining bytes yield three points, and
            // the last two bytes are ignored.
            Value.Data = Enumerable.Range(0, bytes.Length / 4).Select(n => System.BitConverter.ToInt32(bytes, n * 4)).ToArray();
        }
    }

    public class ReadGainRubCompensateParamRx : PayloadRx
    {
        public GainRubCompensateInfo Info;
        /// <summary>
        /// Four signed 16-bit values kept as raw counts, with no scaling, unlike the tenths in
        /// ReadDriverLVTRx.
        /// </summary>
        protected override void Read(BinaryReader r) => Info = new GainRubCompensateInfo
        {
            Resistance = r.ReadInt16(),
            RatedCurrent = r.ReadInt16(),
            RatedTorque = r.ReadInt16(),
            Inertia = r.ReadInt16(),
        };
    }

    public class ReadMechanicalAnalysisDataRx : PayloadRx
    {
        public byte[] Data;
        protected override void Read(BinaryReader r) => Data = ReadRest(r);
    }

    public class MotorAutoSettingRx : PayloadRx
    {
        public MotorAutoSettingResult Value;
        /// <summary>
        /// The status byte is cast to MotorFuncExecuteStatus without a range check, so an unknown
        /// byte becomes an unnamed enum value. A 4-byte cost time follows.
        /// </summary>
        protected override void Read(BinaryReader r) => Value = new MotorAutoSettingResult { Status = (MotorFuncExecuteStatus)r.ReadByte(), CostTime = r.ReadInt32() };
    }

    public class MotorPolarPosRx : PayloadRx
    {
        public MotorPolarPosResult Value;
        protected override void Read(BinaryReader r) => Value = new MotorPolarPosResult { Status = (MotorFuncExecuteStatus)r.ReadByte() };
    }

    public class MotorParamStudyRx : PayloadRx
    {
        public MotorStudyResult Value;
        protected override void Read(BinaryReader r) => Value = new MotorStudyResult { Status = (MotorFuncExecuteStatus)r.ReadByte() };
    }

    public class InstSincalibRx : PayloadRx
    {
        public InstSincalibResult Value;
        protected override void Read(BinaryReader r) => Value = new InstSincalibResult { Status = (MotorFuncExecuteStatus)r.ReadByte() };
    }

    /// <summary>
    /// 通道数，各通道的字数（ushort，16 位字，每点两字），然后各通道的点（int）
    /// </summary>
    public class ReadWaveDataRx : PayloadRx
    {
        public WaveData Data;
        protected override void Read(BinaryReader r)
        {
            var channels = r.ReadByte();
            // ToArray makes every count be read before any point, which the layout needs because
            // all counts precede the points.
            var counts = Enumerable.Range(0, channels).Select(n => (int)r.ReadUInt16()).ToArray();
            // A count c gives c / 2 ints, read channel by channel in order. Counts {4, 6} read 2
            // points, then 3 points.
            Data = new WaveData { Counts = counts, Values = counts.Select(c => Enumerable.Range(0, c / 2).Select(n => r.ReadInt32()).ToArray()).ToArray() };
        }
    }

    public class AlarmEntry
    {
        public int Code;
    }

    /// <summary>
    /// 报警码（ushort）依次排列
    /// </summary>
    public class ReadAlarmRx : PayloadRx
    {
        public List<AlarmEntry> Alarm;
        protected override void Read(BinaryReader r) => Alarm = ReadCodes(r);

        /// <summary>
        /// ReadAlarmRx and ReadAlarmHistoryRx both use this. The remaining bytes are taken two at a
        /// time as codes, so an empty payload gives an empty list and an odd last byte is skipped.
        /// </summary>
        internal static List<AlarmEntry> ReadCodes(BinaryReader r)
        {
            var bytes = ReadRest(r);
            return Enumerable.Range(0, bytes.Length / 2).Select(n => new AlarmEntry { Code = System.BitConverter.ToUInt16(bytes, n * 2) }).ToList();
        }
    }

    public class ReadAlarmHistoryRx : PayloadRx
    {
        public List<AlarmEntry> History;
        protected override void Read(BinaryReader r) => History = ReadAlarmRx.ReadCodes(r);
    }

    public class ReadObjectValueRx : PayloadRx
    {
        public byte[] Value;
        /// <summary>
        /// The value is kept as raw remaining bytes; any interpretation is left to the caller.
        /// </summary>
        protected override void Read(BinaryReader r) => Value = ReadRest(r);
    }

    public class PrintInfo
    {
        public string Message;
    }

    public class PrintRx : PayloadRx
    {
        public PrintInfo PrintInfo;
        /// <summary>
        /// Trim('\0') removes only leading and trailing zero bytes, so a zero in the middle stays
        /// in the string. Under ASCII decoding, bytes above 127 come out as '?'.
        /// </summary>
        protected override void Read(BinaryReader r) => PrintInfo = new PrintInfo { Message = System.Text.Encoding.ASCII.GetString(ReadRest(r)).Trim('\0') };
    }
}
