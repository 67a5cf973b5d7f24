using System;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 命令码
    /// </summary>
    public enum CmdCode : int
    {
        // base 功能
        ReadDriverVersion,// Reply Format: DriverVersion-int32_t
        /// <summary>
        /// Members have no explicit values, so each code is its position; inserting or reordering
        /// members shifts every later code.
        /// </summary>
        ReadDriverModel,
        ReadMotorModel,
        ReadBaseValue,
        SetBaudRate,
        /// <summary>
        /// The axis name reply is a fixed 16-character field.
        /// </summary>
        ReadAxisName,// Reply Format: AxisName-16 Character.
        WriteAxisName,

        ReadPrintMessage,
        // Alarm功能
        ClearAlarms,
        ClearHistoryAlarms,
        /// <summary>
        /// Alarm replies are lists of 16-bit codes, one per alarm.
        /// </summary>
        ReadAlarms,// Reply Format: Alarm[0]-UInt_16,Alarm[1]-UInt_16,......
        ReadHistoryAlarms,// Reply Format: Alarm[0]-UInt_16,Alarm[1]-UInt_16,......
        ReadWarnings,// Reply Format: Warning[0]-UInt_16,Warning[1]-UInt_16,......
        ReadAlarmMasks,// Reply Format: Mask[0]-UInt_16,Mask[1]-UInt_16,......
        WriteAlarmMasks,// Param Format: Mask[0]-UInt_16,Mask[1]-UInt_16,......
        // Trial Run功能
        WriteTrialRunParameterValue,
        TrialRunOperate,
        SetTrialRunFormState,
        ReadTrialRunState,
        // Monitor功能
        ReadServoStatus,
        // Parameter功能（通用）
        ReadParameterRAMValue,// Param Format: AxisNum-UInt_8;ParamID-UInt_8
        // reply Format :ParamData
        ReadParametersRAMValue,// Param Format: AxisNum-UInt_8;StartID-UInt_8;Length-UInt_8
        // reply Format :ParamData0,ParamData1,...,ParamDatan
        WriteParameterValue,// Param Format: AxisNum-UInt_8;ParamID-UInt_8;Value-int32_t/UInt_32
        /// <summary>
        /// Flushing copies the axis parameters to EEPROM, apart from the RAM write done by
        /// WriteParameterValue.
        /// </summary>
        FlushParametersValueToEEP,// Param Format: AxisNum-UInt_8
        /// <summary>
        /// Address reads return 16-bit words, each sent high byte first and then low byte.
        /// </summary>
        ReadParameterValueFromAddress,// Param Format: Address-UInt_16,Number-UInt_16
        // reply Format :Param[0],Param[1],...,Param[n]
        // Param[i]=HighByte[i],LowByte[i]
        // HighByte[i] is High 8 bit of Param[i] and LowByte[i] is Low 8 bit of Param[i]
        WriteParameterValueToAddress,// Param Format: Address-UInt16,HighByte[0],LowByte[0],...,HighByte[n],LowByte[n]

        /// <summary>
        /// EEP and RAM reads differ in which store is read, so values may disagree until a flush.
        /// </summary>
        ReadParameterEEPValue,// Param Format: AxisNum-UInt_8;ParamID-UInt_8
        // reply Format :ParamData
        ReadParameterProperty,// Param Format: AxisNum-UInt_8;ParamID-UInt_8
        // reply Format :Max,Min,Def,Unit,Target,Precision,Format,Access
        // Int32_t Max,Int32_t Min,Int32_t Def,Int8 Unit[3],UInt8 Target,UInt8 Precision,UInt8 Format,UInt8 Access.l

        ReadParametersProperty,// Param Format: AxisNum-UInt_8;StartID-UInt_8;Length-UInt_8
        // reply Format : Max0,Min0,Def0,Unit0[0],...,Format0,Access0...Maxn,Minn,Defn,Unitn[0],...,Formatn,Accessn.l
        WriteParametersValue,// Param Format: AxisNum-UInt_8;StartID-UInt_8;Length-UInt_8;ParamData0,...ParamDataN
        ResetParametersValue,// Param Format: AxisNum-UInt_8
        ReadParametersEEPValue,// Param Format: AxisNum-UInt_8;StartID-UInt_8;Length-UInt_8
        // reply Format :ParamData
        ReadParametersDEFValue,// Param Format: AxisNum-UInt_8;StartID-UInt_8;Length-UInt_8
        // reply Format :ParamData
        ReadObjectValue,// Param Format: AxisNum-UInt_8;ParamID-UInt_16
        // reply Format :ParamData
        WriteObjectValue,// Param Format: AxisNum-UInt_8;ParamID-UInt_16;ParamData
        /// <summary>
        /// All parameter IDs come first, then all data values, in the same order.
        /// </summary>
        WriteObjectsValue,// Param Format: AxisNum-UInt_8;ParamNum-UInt_8;ParamID0-UInt_16;ParamID1-UInt_16;...;ParamData1;ParamData2,...,ParamDataN
        FlushObjectsToEEP,// Param Format: AxisNum-UInt_8
        ResetObjectsValue,// Param Format: AxisNum-UInt_8
        /// <summary>
        /// Property replies repeat the Max, Min, Def, Unit, Target, Precision, Format and Access
        /// record once per ID.
        /// </summary>
        ReadObjectsProperty,// Param Format: AxisNum-UInt_8;ParamNum-UInt_8;ParamIDList[0]-UInt_16;ParamIDList[1]-UInt_16;...
        // reply Format : Max0,Min0,Def0,Unit0[0],...,Format0,Access0...Maxn,Minn,Defn,Unitn[0],...,Formatn,Accessn.l
        ReadObjectValues,// Param Format: AxisNum-UInt_8;ParamID-UInt_16;Num-UInt_16
        // reply Format : ParamData1,ParamData2,...,ParamDataN
        // Firmware功能
        UpgradeFirmware,
        /// <summary>
        /// Progress is returned as a 16-bit signed value.
        /// </summary>
        UpdateFirmwareProgress,// Reply Format:Progress:int_16
        // Wave功能
        WaveOperate,// Param Format: Operate(0)-UInt_8: 0 Config and Start,1 Stop
        ReadWaveData,
        // reply Format: WaveData-byte[]
        WriteWaveTrigger,// Param Format: LowerBit-Int_32/8,UpperBit-Int_32/8 
        // Gain功能
        ReadGainVibFrequency,// Reply Format: frequency-UInt_16,gain-UInt_16,Phase-UInt_16
        /// <summary>
        /// Gain estimate replies carry three 16-bit values: inertia ratio, frequency response and
        /// vibration frequency.
        /// </summary>
        ReadGainEstimateParameter,// Reply Format: InertialRatio-UInt_16,FrequencyResponse-UInt_16,VibFrequency-UInt_16

        // FFT功能
        ReadFFTData,// Param Format: ChannelNo-UInt_16,Fn[0]-UInt_16,Fn[1]-UInt_16,Num-UInt_16;
        // reply Format: Fn[0],FData[0],Fn[1],FData[1],...,Fn[Num],FData[Num]

        // 加减速度摩擦补偿
        RubCompensateOperate,// Param Format: CompensateOperate(0)-UInt_8: 0 config,start and upload,1 stop
        /// <summary>
        /// Each sample holds position and forward and reverse speed as 32-bit integers.
        /// </summary>
        RubCompensateWaveData,// Reply Format: Position-Int32,ForwardSpeed-Int32,ReverseSpeed-Int32;
        /// <summary>
        /// Fields are in fixed order with reserved slots, so the packed layout must keep them.
        /// </summary>
        RubCompensateParam,// Param Format: FW_Vel-Int32,FW_Acc-Int32,Reserve-Int32,RV_Vel-Int32,RV_Acc-Int32,Reserve-Int32,Position-Int32,Damping-Uint16,Reserve-uint16;

        ReadMechanicalAnalysisData,	// Param Format: Reserve-UInt16 
        // reply Format:PeakData-UInt16,PeakCVFrequency-UInt16,PeakCVGain-UInt16,VibrationSpeed-Int16,LowestResponseFrequency-UInt16,...
        WriteMechanicalAnalysisData,// Param Format: FrictionCoef-UInt16

        // Mechanical analysis
        MechanicalAnalysis,				// Param Format: CMD-UInt16,Data0-Any,Data1-Any...
        /// <summary>
        /// The first word selects the sub-command; the data that follows depends on it.
        /// </summary>
        MechanicalAnalysisSetting,			// Param Format: CMD-UInt16,Data0-Any,Data1-Any...

        // I/O Monitor
        ReadInPort,
        ReadOutPort,

        // Motor auto adapt
        MotorAutoSetting,
        /// <summary>
        /// Motor adaptation commands run as multi-step functions on the drive.
        /// </summary>
        MotorPolarPos,
        ResetEncoder,
        ZeroingEncoder,
        InstSincalib,
        MotorParamStudy,
        ReadAbsoluteEncoder,

        // Cur Monitor
        ReadSpeed,
        ReadTorque,
        ReadDriverLVT,
        ReadDeviation,
        ReadCmdPulse,
        ReadFeedbackPulseCounter,
        ReadAnalogInputVoltage,
        ReadExternalGrating,
        /// <summary>
        /// Current monitor reads, each returning one live quantity.
        /// </summary>
        ReadInnerMonitorDataDS,

        // Port
        PortForceOutput,

        // analog adjust
        AdjustAnalog,

        // write type and model
        WriteDriverModel,
        WriteMotorModel,

        // register
        ReadRegisterInfo,
        WriteRegisterInfo,

        // axis
        ReadAxisAddress,
        WriteAxisAddress,

        // software
        ResetSoftware,

        // gantry driver
        ReadGantryConfig,
        /// <summary>
        /// Gantry configuration read and write for paired axes.
        /// </summary>
        WriteGantryConfig,

        // Board Test
        EnableBoardTest,
        /// <summary>
        /// Board test must be enabled before its status is read.
        /// </summary>
        ReadBoardTestStatus,

        //command invalid!!!
        Empty,
    }
}
