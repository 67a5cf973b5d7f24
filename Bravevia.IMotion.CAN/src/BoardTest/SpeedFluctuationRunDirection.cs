/*
 * Run direction for a speed fluctuation test: forward or reverse.
 */
namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>速度波动测试运行方向。</summary>
    internal enum SpeedFluctuationRunDirection
    {
        Forward = 0,
        Reverse = 1
    }
}
