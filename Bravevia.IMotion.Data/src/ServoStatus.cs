/*
 * Holds the decoded servo status word plus boot and external servo-on flags.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 伺服状态
    /// </summary>
    public class ServoStatus
    {
        public int Status { get; set; }

        public bool IsBoot { get; set; }

        public bool IsExternalServoOn { get; set; }
    }
}
