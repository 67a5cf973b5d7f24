/*
 * Carries only the execution status of motor parameter self-learning.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 电机参数自学习结果
    /// </summary>
    public class MotorStudyResult
    {
        public MotorFuncExecuteStatus Status { get; set; }
    }
}
