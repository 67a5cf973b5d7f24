/*
 * Wraps one SerialPort so callers can open it by name and rate, write bytes, drop pending input
 * and collect incoming bytes for a set time. TryOpen first closes any current port, so a session
 * holds at most one port at a time. Open turns a failed TryOpen into exceptions, and Dispose
 * simply calls Close. Port calls run under the sync lock; Write, DiscardInBuffer and ReadInto
 * first copy the port reference into a local and check that it is open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;

namespace Bravevia.IMotion.CAN.Common.Device
{
    public sealed class SerialPortSession : IDisposable
    {
        private readonly object sync = new object();
        private SerialPort port;
        /// <summary>
        /// Set by each catch in TryOpen and not cleared on success; Open passes it on as the inner
        /// exception.
        /// </summary>
        private Exception lastOpenError;

        public bool IsOpen
        {
            get { return port != null && port.IsOpen; }
        }

        public string PortName
        {
            get { return port != null ? port.PortName : null; }
        }

        public bool TryOpen(string portName, int baudRate)
        {
            if (string.IsNullOrWhiteSpace(portName))
                return false;

            // Releases the previous port before building a new one, so a failed open leaves the
            // session closed rather than still on the old port.
            Close();

            SerialPort candidate = null;
            try
            {
                // Line settings are fixed at 8 data bits, no parity, one stop bit, 500 ms read and
                // write timeouts, and DTR and RTS raised; only the name and baud rate vary.
                candidate = new SerialPort(portName.Trim())
                {
                    BaudRate = baudRate,
                    DataBits = 8,
                    Parity = Parity.None,
                    StopBits = StopBits.One,
                    ReadTimeout = 500,
                    WriteTimeout = 500,
                    DtrEnable = true,
                    RtsEnable = true,
                };
                candidate.Open();
                port = candidate;
                // Clearing candidate hands ownership to port, so the finally block does not close
                // the port that was just opened.
                candidate = null;
                return true;
            }
            catch (UnauthorizedAccessException ex)
            {
                lastOpenError = ex;
                return false;
            }
            catch (IOException ex)
            {
                lastOpenError = ex;
                return false;
            }
            catch (ArgumentException ex)
            {
                lastOpenError = ex;
                return false;
            }
            finally
            {
                // Reached only on failure, including exception types not caught above, which still
                // propagate after cleanup; errors from Close and Dispose are swallowed so they do
                // not replace the original outcome.
                if (candidate != null)
                {
                    try
                    {
                        if (candidate.IsOpen)
                            candidate.Close();
                    }
                    catch
                    {
                    }

                    try
                    {
                        candidate.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary> 失败抛出异常（供需要错误详情的调用方使用）。 </summary>
        public void Open(string portName, int baudRate)
        {
            if (string.IsNullOrWhiteSpace(portName))
                throw new ArgumentException("端口名无效。", nameof(portName));

            // The blank-name check above means every false from TryOpen here comes from a catch,
            // so lastOpenError holds the current cause.
            if (!TryOpen(portName, baudRate))
                throw new IOException(string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "无法打开串口「{0}」。端口不存在、已被其他程序占用、或当前用户无访问权限。",
                    portName.Trim()), lastOpenError);
        }

        public void Close()
        {
            lock (sync)
            {
                // Calling Close when nothing is open does nothing, so it can be called repeatedly.
                if (port != null)
                {
                    try
                    {
                        if (port.IsOpen)
                            port.Close();
                    }
                    catch
                    {
                    }

                    port.Dispose();
                    port = null;
                }
            }
        }

        public void Write(byte[] data, int offset, int count)
        {
            // A null buffer or a non-positive count returns without writing.
            if (data == null || count <= 0)
                return;
            SerialPort p = port;
            if (p == null || !p.IsOpen)
                throw new InvalidOperationException("串口未打开。");
            lock (sync)
            {
                p.Write(data, offset, count);
            }
        }

        public void DiscardInBuffer()
        {
            SerialPort p = port;
            if (p == null || !p.IsOpen)
                return;
            lock (sync)
            {
                p.DiscardInBuffer();
            }
        }

        public void ReadInto(System.Collections.Generic.List<byte> buffer, int overallTimeoutMs)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            SerialPort p = port;
            if (p == null || !p.IsOpen)
                return;

            // Loops until overallTimeoutMs has elapsed even if data arrived early, so a call with
            // 400 always takes about 400 ms; zero or less returns at once.
            Stopwatch w = System.Diagnostics.Stopwatch.StartNew();
            while (w.ElapsedMilliseconds < overallTimeoutMs)
            {
                int available;
                lock (sync)
                {
                    available = p.BytesToRead;
                }
                if (available > 0)
                {
                    // Reads exactly the number of bytes reported as available into a new chunk and
                    // appends only the count actually returned.
                    byte[] chunk = new byte[available];
                    int got;
                    lock (sync)
                    {
                        got = p.Read(chunk, 0, available);
                    }
                    if (got > 0)
                    {
                        for (int i = 0; i < got; i++)
                            buffer.Add(chunk[i]);
                    }
                }
                else
                {
                    System.Threading.Thread.Sleep(1);
                }
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
