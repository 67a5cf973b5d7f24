/*
 * Wraps one System.IO.Ports.SerialPort behind IBaudRateTransmitter. It defaults to 115200 baud and
 * 500 ms timeouts, and uses COM1 when no name is given. Exceptions from the port become return
 * values: false, -1, 0 or a partial byte count. StatusChanged is raised only when Open or Close
 * actually changes the port state.
 */
using System;
using System.IO.Ports;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 串口通讯管理器
    /// </summary>
    public class SerialPortTransmitter : IBaudRateTransmitter
    {
        private readonly SerialPort port;

        public event EventHandler StatusChanged;

        public SerialPortTransmitter(string portName)
        {
            // A null portName falls back to "COM1". Other settings keep the SerialPort defaults
            // shown in CompleteDescription.
            port = new SerialPort { PortName = portName ?? "COM1", BaudRate = 115200, ReadTimeout = 500, WriteTimeout = 500 };
        }

        public DeviceType DeviceType => DeviceType.SerialPort;

        public string DeviceID => port.PortName;

        public string DeviceName => port.PortName;

        public string SimpleDescription => $"{port.PortName}";

        public string CompleteDescription => $"{port.PortName},{port.BaudRate},{port.Parity},{port.DataBits},{port.StopBits}";

        public uint ReadTimeout => (uint)port.ReadTimeout;

        public uint WriteTimeout => (uint)port.WriteTimeout;

        public bool IsOpen => port.IsOpen;

        /// <summary>
        /// 波特率
        /// </summary>
        public uint BaudRate
        {
            get => (uint)port.BaudRate;
            set => port.BaudRate = (int)value;
        }

        /// <summary>
        /// SetBaudRate does not check against this list; only SerialPort itself can reject a value.
        /// </summary>
        public uint[] BaudRates { get; } = { 9600, 19200, 38400, 57600, 115200, 230400, 460800, 921600 };

        /// <summary>
        /// Returns false instead of throwing when SerialPort rejects the rate, for example zero.
        /// </summary>
        public bool SetBaudRate(uint baudRate)
        {
            try
            {
                BaudRate = baudRate;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// An already open port returns true without raising the event. A failed open returns false
        /// and raises nothing.
        /// </summary>
        public bool Open()
        {
            if (!port.IsOpen)
            {
                try
                {
                    port.Open();
                }
                catch (Exception)
                {
                    return false;
                }
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
            return port.IsOpen;
        }

        /// <summary>
        /// Returns true whenever the port ends up closed, even if it was never open.
        /// </summary>
        public bool Close()
        {
            if (port.IsOpen)
            {
                port.Close();
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
            return !port.IsOpen;
        }

        /// <summary>
        /// Loops until length bytes arrive or the port throws. On a timeout after 6 of 10 bytes it
        /// returns 6, while data still has length 10, so callers must use the returned count.
        /// </summary>
        public int Read(out byte[] data, int length)
        {
            var buffer = new byte[length];
            int count = 0;
            try
            {
                while (count < length)
                {
                    count += port.Read(buffer, count, length - count);
                }
            }
            catch (Exception)
            {
                // timeout or closed port: return what has arrived
            }
            data = buffer;
            return count;
        }

        /// <summary>
        /// Returns -1 on a timeout or any other failure.
        /// </summary>
        public int ReadByte()
        {
            try
            {
                return port.ReadByte();
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns length on success and 0 on any exception.
        /// </summary>
        public int Write(byte[] data, int offset, int length)
        {
            try
            {
                port.Write(data, offset, length);
                return length;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public int WriteByte(byte value) => Write(new[] { value }, 0, 1);

        /// <summary>
        /// Returns false on a closed port, because discarding buffers requires an open port.
        /// Otherwise it drops any unread input and unsent output.
        /// </summary>
        public bool FlushBuffer()
        {
            if (!port.IsOpen)
            {
                return false;
            }
            port.DiscardInBuffer();
            port.DiscardOutBuffer();
            return true;
        }

        public void SetReadTimeout(uint timeout) => port.ReadTimeout = (int)timeout;

        public void SetWriteTimeout(uint timeout) => port.WriteTimeout = (int)timeout;

        /// <summary>
        /// Close runs first so listeners get StatusChanged before the port is disposed.
        /// </summary>
        public void Dispose()
        {
            Close();
            port.Dispose();
        }
    }
}
