/*
 * Capitalised string keys that name the monitoring targets. Some values differ from their field
 * names: Alarm holds "Message" and Parameter holds "Param". Code that matches on the string must
 * therefore use the value, not the field name.
 */
namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 要监控的目标英文名称
    /// </summary>
    public static class TargetName
    {
        public const string IOFunc = "IOFunc";
        public const string Firmware = "Firmware";
        public const string MotorFunc = "MotorFunc";
        public const string Alarm = "Message";
        public const string Monitor = "Monitor";
        public const string Gain = "Gain";
        public const string WaveMonitor = "WaveMonitor";
        public const string TrialRun = "TrialRun";
        public const string Parameter = "Param";
        public const string ObjectParam = "ObjectParam";
        public const string Register = "Register";
        public const string Base = "Base";
        public const string TaskNotify = "TaskNotify";
        /// <summary>
        /// The value is spelled "FftAnalysis", which does not match the field name's casing.
        /// </summary>
        public const string FFTAnalysis = "FftAnalysis";
        public const string GantryAxis = "GantryAxis";
        public const string Test = "Test";
        public const string DriverTest = "DriverTest";
        public const string Project = "Project";
        public const string AnalogAdjust = "AnalogAdjust";
    }
}
