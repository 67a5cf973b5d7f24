/*
 * Holds the status of a motor auto-setting run and its CostTime as an int.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 电机参数自适应结果
    /// </summary>
    public class MotorAutoSettingResult
    {
        public MotorFuncExecuteStatus Status { get; set; }

        public int CostTime { get; set; }
    }
}
