/*
 * Which motor function is active, with None (0) as the default; only InstSincalibFunc keeps a Func
 * suffix.
 */
namespace Bravevia.IMotion.Servo
{
    public enum MotorFuncType:int
    {
        None = 0,
        MotorAnalyze = 1,
        MotorStudy = 2,
        SpeedCompensation = 3,
        MotorSetupWizard = 4,
        MotorAutoSetting = 5,
        MotorPolarPos = 6,
        InstSincalibFunc = 7,
    }
}
