namespace Bravevia.IMotion.CAN.Common
{
    public sealed partial class HostComputer
    {
        /// <summary>编码器校零默认总等待时间（含轮询）。</summary>
        private const int DriverEncoderZeroTimeoutMs = 60000;

        private HostComputerHardware hardware;

        /// <summary>型号 / 生产编号读取（基于 0x01AC）。</summary>
        public HostComputerHardware Hardware => hardware ?? (hardware = new HostComputerHardware(this));

        /// <summary>
        /// 编码器校零：其他模式控制（0x0113）enable=1、模式 0x0007，轮询至完成。
        /// 返回 (是否成功, 最后状态)；超时时状态为 0xFE。
        /// </summary>
        public (bool, byte) DriverEncoderZero(int driveIndex, int totalOperationTimeoutMs = DriverEncoderZeroTimeoutMs)
        {
            var ok = OtherModeControl(driveIndex, 0x01, 0x0007, totalOperationTimeoutMs, out var lastStatus);
            return (ok, lastStatus);
        }
    }
}
