/*
 * Wraps one unsigned 32-bit axis address read from the device.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 轴地址
    /// </summary>
    public class AxisAddress
    {
        public uint Address { get; set; }
    }
}
