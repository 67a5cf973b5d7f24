/*
 * Implements ITransmitter with no device behind it. Open and Close only flip IsOpen, raising
 * StatusChanged on a real change, and always report success. Reads return nothing (0 bytes, or -1
 * from ReadByte). Writes report every byte as sent, and timeouts are only stored.
 */
using System;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 模拟通讯管理器：没有设备在后面，Communicator 不经它收发任何命令
    /// </summary>
    public class SimuTransmitter : ITransmitter
    {
        public event EventHandler StatusChanged;

        public DeviceType DeviceType => DeviceType.Simu;

        public string DeviceID => "Simu";

        public string DeviceName => "Simu";

        public string SimpleDescription => "Simu";

        public string CompleteDescription => "Simu";

        public uint ReadTimeout { get; private set; } = 500;

        public uint WriteTimeout { get; private set; } = 500;

        public bool IsOpen { get; private set; }

        public bool Open()
        {
            if (!IsOpen)
            {
                IsOpen = true;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
            return true;
        }

        public bool Close()
        {
            if (IsOpen)
            {
                IsOpen = false;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
            return true;
        }

        /// <summary>
        /// Unlike the serial version, data is an empty array rather than a buffer of the requested
        /// length.
        /// </summary>
        public int Read(out byte[] data, int length)
        {
            data = new byte[0];
            return 0;
        }

        public int ReadByte() => -1;

        /// <summary>
        /// Reports length without touching data, so nothing is checked or sent.
        /// </summary>
        public int Write(byte[] data, int offset, int length) => length;

        public int WriteByte(byte value) => 1;

        public bool FlushBuffer() => true;

        public void SetReadTimeout(uint timeout) => ReadTimeout = timeout;

        public void SetWriteTimeout(uint timeout) => WriteTimeout = timeout;

        public void Dispose() => Close();
    }
}
