/*
 * Collects lowercase string keys for axis functions as const fields. Because they are const, each
 * value is compiled into any assembly that reads it, so changing a string means rebuilding the
 * callers. Most keys are the member name in lowercase, but two are not.
 */
namespace Bravevia.IMotion.Config
{
    public static class AxisFunction
    {
        public const string Pin = "pin";

        public const string Parameter = "parameter";

        public const string Wave = "wave";

        public const string Alarm = "alarm";

        public const string AlarmMask = "alarmmask";

        public const string Firmware = "firmware";

        public const string TrialRun = "trialrun";

        public const string Gain = "gain";

        public const string InstClear = "instclear";

        public const string InstReset = "instreset";

        public const string AutoAdjust = "autoadjust";

        public const string MotorSetupWizard = "motorsetupwizard";

        public const string MotorPolar = "motorpolar";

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

        public const string FFTAnalysis = "fftanalysis";

        /// <summary>
        /// The stored key is "gantryaxis", which is not the member name in lowercase. Code that
        /// compares keys sees this string.
        /// </summary>
        public const string Gantry = "gantryaxis";

        public const string Project = "project";

        public const string PrintMessage = "printmessage";

        public const string SpeedCompensation = "speedcompensation";

        public const string ParameterTest = "parametertest";

        public const string MechanicalAnalysis = "mechanicalanalysis";

        /// <summary>
        /// The key "regressorigin" does not follow from the member name, so a text search for one
        /// will not find the other.
        /// </summary>
        public const string ProcessSectionGuide = "regressorigin"; 

        public const string PositionComparison = "positioncomparison";
    }
}
