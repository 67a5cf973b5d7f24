/*
 * Labels a drive-test CSV file by purpose; Unknown is the zero default.
 */
namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>驱动测试 CSV 文件用途。</summary>
    internal enum DriveTestCsvKind
    {
        Unknown = 0,
        SpeedFeedback,
        WaveAligned
    }
}
