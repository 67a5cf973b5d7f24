/*
 * Holds a firmware upgrade progress snapshot of bytes sent and total bytes, stored exactly as
 * given, without range checks.
 */
namespace Bravevia.IMotion.CAN.Firmware
{
    /// <summary>固件升级进度：已发送字节数 / 固件总字节数。</summary>
    public sealed class FirmwareUpgradeProgress
    {
        public FirmwareUpgradeProgress(long bytesSent, long totalBytes)
        {
            BytesSent = bytesSent;
            TotalBytes = totalBytes;
        }

        public long BytesSent { get; }

        public long TotalBytes { get; }
    }
}
