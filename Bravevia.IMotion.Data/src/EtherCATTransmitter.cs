/*
 * Adapts an EtherCAT slave to ITransmitter by passing whole frames through the SOEMHelper mailbox
 * calls. Open and Close only flip IsOpen and raise StatusChanged when the value really changes;
 * neither one touches the slave. Write copies the requested slice into its own frame before
 * sending it, and Read returns whatever frame the mailbox holds. FlushBuffer reads once to drop a
 * leftover reply, so the expected sequence is flush, write, then read.
 */
using System;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 以太控通讯管理器：经主站的从站邮箱收发，一次写入一帧请求，一次读出整帧应答（无字节流、无握手）
    /// </summary>
    public class EtherCATTransmitter : ITransmitter
    {
        public event EventHandler StatusChanged;

        public EC_Slave Slave { get; }

        public EtherCATTransmitter(EC_Slave slave)
        {
            Slave = slave;
        }

        public DeviceType DeviceType => DeviceType.EtherCAT;

        public string DeviceID => $"{Slave.Name}@{Slave.Address:X4}";

        public string DeviceName => Slave.Name;

        public string SimpleDescription => DeviceID;

        public string CompleteDescription => DeviceID;

        public uint ReadTimeout { get; private set; } = 500;

        public uint WriteTimeout { get; private set; } = 500;

        public bool IsOpen { get; private set; }

        public bool Open() => SetOpen(true);

        public bool Close() => SetOpen(false);

        private bool SetOpen(bool open)
        {
            if (IsOpen != open)
            {
                IsOpen = open;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
            return true;
        }

        /// <summary>
        /// 读出邮箱中的整帧应答，length 不限制帧长；没有应答时返回 0
        /// </summary>
        public int Read(out byte[] data, int length)
        {
            return SOEMHelper.MailboxRead(Slave, out data) ? data.Length : 0;
        }

        /// <summary>
        /// Single-byte reads are not supported here, so this always returns -1, the usual "no byte"
        /// signal.
        /// </summary>
        public int ReadByte() => -1;

        public int Write(byte[] data, int offset, int length)
        {
            var frame = new byte[length];
            Array.Copy(data, offset, frame, 0, length);
            // Returns the full length on success and 0 on failure, never a partial count.
            return SOEMHelper.MailboxWrite(Slave, frame) ? length : 0;
        }

        public int WriteByte(byte value) => Write(new[] { value }, 0, 1);

        /// <summary>
        /// 丢弃邮箱中未取走的旧应答
        /// </summary>
        public bool FlushBuffer()
        {
            SOEMHelper.MailboxRead(Slave, out _);
            return true;
        }

        public void SetReadTimeout(uint timeout) => ReadTimeout = timeout;

        public void SetWriteTimeout(uint timeout) => WriteTimeout = timeout;

        public void Dispose() => Close();
    }
}
