/*
 * Holds a single model string, WiseModel, for the fitted motor.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 配装电机型号
    /// </summary>
    public class MotorModel
    {
        public string WiseModel { get; set; }
    }
}
