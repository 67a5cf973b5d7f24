/*
 * Pairs a control function's on/off state, index and display text with its target and the Function
 * object it was built from.
 */
namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 监控页上的一个控制功能
    /// </summary>
    public class MonitorItemFunc
    {
        public Target Target { get; set; }

        public int Index { get; set; }

        public string Name { get; set; }

        public string Token { get; set; }

        public bool Value { get; set; }

        public string Descript { get; set; }

        public Function OrigFunc { get; set; }
    }
}
