/*
 * Carries only the execution status of motor polarity self-adjustment.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 电机极性自调整结果
    /// </summary>
    public class MotorPolarPosResult
    {
        public MotorFuncExecuteStatus Status { get; set; }
    }
}
