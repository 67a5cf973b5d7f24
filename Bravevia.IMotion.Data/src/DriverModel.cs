/*
 * Pairs a drive's model text with its serial number text.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 驱动器型号与序列号
    /// </summary>
    public class DriverModel
    {
        public string Model { get; set; }

        public string SeriesNo { get; set; }
    }
}
