/*
 * Carries three integer encoder readings: Lap, MultiTurn and Status.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 绝对值编码器信息
    /// </summary>
    public class AbsoluteEncoder
    {
        public int Lap { get; set; }

        public int MultiTurn { get; set; }

        public int Status { get; set; }
    }
}
