/*
 * Links one pin's on/off state, index and axis to its target and the Pin object it came from.
 */
namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 监控页上的一个引脚
    /// </summary>
    public class MonitorItemPin
    {
        public Target Target { get; set; }

        public Pin OriginalPin { get; set; }

        public bool Value { get; set; }

        public int Index { get; set; }

        public byte Axis { get; set; }
    }
}
