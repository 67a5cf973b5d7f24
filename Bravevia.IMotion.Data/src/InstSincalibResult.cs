/*
 * Carries only the MotorFuncExecuteStatus of an INST fine calibration.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// INST精细校准结果
    /// </summary>
    public class InstSincalibResult
    {
        public MotorFuncExecuteStatus Status { get; set; }
    }
}
