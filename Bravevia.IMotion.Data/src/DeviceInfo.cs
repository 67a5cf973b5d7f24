/*
 * Plain holder for what is known about one device on a communication channel: the transmitter that
 * reaches it, its model and serial text, register count, status flags and three version strings.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 通讯通道上的设备信息
    /// </summary>
    public class DeviceInfo
    {
        public ITransmitter Transmitter { get; set; }

        public string OriginalModel { get; set; }

        public string SeriesNo { get; set; }

        public int RegisterCount { get; set; }

        public bool? IsBoot { get; set; }

        public bool IsFixture { get; set; }

        public bool UnknownModel { get; set; }

        public bool UnknownBaudRate { get; set; }

        public string DSPVersion { get; set; }

        public string FPGAVersion { get; set; }

        public string BootVersion { get; set; }
    }
}
