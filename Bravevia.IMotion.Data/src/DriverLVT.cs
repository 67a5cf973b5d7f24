/*
 * Holds four double readings of a drive: load rate, regenerative load rate, supply voltage and
 * drive temperature.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 负载率、再生负载率、主电路直流电压与驱动器温度
    /// </summary>
    public class DriverLVT
    {
        public double LoadRate { get; set; }

        public double RebirthLoadRate { get; set; }

        public double SupplyVoltage { get; set; }

        public double DriverTemperature { get; set; }
    }
}
