namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 协议帧的功能码，每个成员一个值
    /// </summary>
    public enum CommandCode : byte
    {
        ReadGantryAxisConfig,
        SetBaudRate,
        ReadAxisName,
        WriteAxisName,
        ReadAlarmMasks,
        ReadCmdPulse,
        ReadFeedbackPulse,
        ReadDriverLVT,
        ReadSpeed,
        ReadTorque,
        ReadDeviation,
        ReadInPort,
        ReadOutPort,
        ForcePinOutput,
        ReadAnalogInputVoltage,
        ReadExternalGrating,
        ReadAbsoluteEncoder,
        ReadInnerDataDS,
        GainReadRVF,
        GainRubOperate,
        GainRubData,
        GainRubParam,
        AnaInZOffsetAdj,
        WriteParametersValue2EEP,
        ReadParametersProperty,
        WriteParametersValue,
        ResetParametersDefaultValue,
        ReadParametersEEPValue,
        ReadParametersDEFValue,
        AlmClearHistory,
        AlmClear,
        WriteObjectValue,
        WriteObjectsValue2EEP,
        ResetObjectsValue2EEP,
        ReadObjectsProperty,
        ReadObjectsValue,
    }
}
