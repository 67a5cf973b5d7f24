/*
 * Lowercase string keys that name the function modules. Being const fields, their values are
 * copied into every caller at compile time, so changing one means rebuilding the code that uses
 * it. Keys are compared as plain strings, so spelling and casing must match exactly wherever they
 * are looked up.
 */
namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 模块 功能的英文名称(单词后添加Func则成类名)
    /// </summary>
    public static class FunctionName
    {
        public const string Pin = "pin";
        public const string Parameter = "parameter";
        public const string Wave = "wave";
        public const string Alarm = "alarm";
        /// <summary>
        /// A key of its own, separate from "alarm", even though it begins with the same letters.
        /// </summary>
        public const string AlarmMask = "alarmmask";
        public const string Firmware = "firmware";
        public const string TrialRun = "trialrun";
        public const string Gain = "gain";
        public const string InstClear = "instclear";
        public const string InstReset = "instreset";
        /// <summary>
        /// 试调
        /// </summary>
        public const string MotorSetupWizard = "motorsetupwizard";
        public const string MotorPolar = "motorpolar";
        /// <summary>
        /// These motor keys share their names with MotorFuncType members, except MotorPolar, which
        /// the enum spells MotorPolarPos.
        /// </summary>
        public const string MotorAutoSetting = "motorautosetting";
        public const string InstSincalib = "instsincalib";
        public const string MotorAnalyze = "motoranalyze";
        public const string MotorStudy = "motorstudy";
        public const string ObjectParam = "objectparam";
        public const string AnalogAdjust = "analogadjust";
        public const string AxisAddress = "axisaddress";
        public const string StationAlias = "stationalias";
        public const string Register = "register";
        public const string WriteCode = "writecode";
        public const string Base = "base";
        public const string Monitor = "monitor";
        /// <summary>
        /// All keys here are lowercase, while TargetName uses different casing for similar names
        /// ("FftAnalysis" against "fftanalysis"), so an ordinal comparison between the two sets
        /// never matches.
        /// </summary>
        public const string FFTAnalysis = "fftanalysis";
        public const string GantryAxis = "gantryaxis";
        /// <summary>
        ///工程
        /// </summary>
        public const string Project = "project";
        public const string PrintMessage = "printmessage";
        public const string SpeedCompensation = "speedcompensation";
        public const string ParameterTest = "parametertest";
        public const string MechanicalAnalysis = "mechanicalanalysis";
    }
}
