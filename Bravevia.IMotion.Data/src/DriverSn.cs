/*
 * Carries a drive model as raw bytes plus month, make number, number and a Step byte that selects
 * which part of the two-step write this is.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 驱动器型号与生产编号（两步写入）
    /// </summary>
    public class DriverSn
    {
        public byte[] DriverModel { get; set; }

        public ushort Month { get; set; }

        public ushort MakeNumber { get; set; }

        public ushort Number { get; set; }

        public byte Step { get; set; }
    }
}
