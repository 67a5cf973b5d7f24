/*
 * Holds two analog input voltage readings as doubles, one per input.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 模拟输入电压
    /// </summary>
    public class AnalogInputVoltage
    {
        public double InputValue1 { get; set; }

        public double InputValue2 { get; set; }
    }
}
