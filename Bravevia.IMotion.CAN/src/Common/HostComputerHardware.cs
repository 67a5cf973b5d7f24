namespace Bravevia.IMotion.CAN.Common
{
    /// <summary>读取方式（CAN 节点协议下统一经 0x01AC 读取，取值仅作调用方标识）。</summary>
    public enum SdoAccessType
    {
        SegmentedRpDoBMS
    }

    /// <summary>一次读取的结果：是否成功及读到的文本。</summary>
    public sealed class HardwareReadResult
    {
        public HardwareReadResult(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; }

        public string Message { get; }
    }

    /// <summary>驱动器型号与生产编号读取，基于 <see cref="HostComputer.ReadDriverModel(int, out byte, out byte, out ushort, out ushort, out string)"/>。</summary>
    public sealed class HostComputerHardware
    {
        private readonly HostComputer host;

        internal HostComputerHardware(HostComputer host)
        {
            this.host = host;
        }

        /// <summary>读取驱动器型号（ASCII）。</summary>
        public HardwareReadResult ReadModel(int driveIndex, SdoAccessType accessType)
        {
            if (!host.ReadDriverModel(driveIndex, out _, out _, out _, out _, out var modelAscii))
            {
                return new HardwareReadResult(false, null);
            }

            return new HardwareReadResult(true, modelAscii ?? string.Empty);
        }

        /// <summary>读取生产编号：年(2) 月(2) 生产序号(4) 序列号(5)，共 13 位数字（与板测输入格式一致）。</summary>
        public HardwareReadResult ReadProduction(int driveIndex, SdoAccessType accessType)
        {
            if (!host.ReadDriverModel(driveIndex, out var month, out var year, out var order, out var serial, out _))
            {
                return new HardwareReadResult(false, null);
            }

            return new HardwareReadResult(true, BoardTest.DriveTestFormBase.FormatDriveProductionNumber(year, month, order, serial));
        }
    }
}
