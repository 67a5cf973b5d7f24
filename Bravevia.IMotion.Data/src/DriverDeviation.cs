/*
 * Holds two integer offsets, one for the command position and one for the encoder position.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 位置偏差
    /// </summary>
    public class DriverDeviation
    {
        public int CommandPositionOffset { get; set; }

        public int EncoderPositionOffset { get; set; }
    }
}
