/*
 * Holds the drive's DSP and FPGA software versions as strings.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 驱动器软件版本
    /// </summary>
    public class DriverVersion
    {
        public string DSP { get; set; }

        public string FPGA { get; set; }
    }
}
