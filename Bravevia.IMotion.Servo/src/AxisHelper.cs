namespace Bravevia.IMotion.Servo
{
    public static class AxisHelper
    {
        /// <summary>
        /// Axes are numbered from 0 and shown from 1: axis 0 is "轴1".
        /// </summary>
        public static string GetAxisName(this byte axis) => $"轴{axis + 1}";
    }
}
