/*
 * Implements ITransmitter as an in-memory serial line to a simulated device. Writes are copied and
 * passed straight to the device's input. Replies the device pushes are queued and handed out one
 * byte at a time, with each byte waiting at most ReadTimeout. One lock on the queue serializes the
 * pushing side and the readers, and PulseAll wakes waiting readers when bytes arrive.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Tests.Channel
{
    /// <summary>
    /// A serial line to a stand-in in this process: what the channel writes goes to the stand-in's Input,
    /// what the stand-in answers is read back with the line's read timeout. (A real serial port on a pty
    /// needs LD_PRELOAD of stubs/native/libptyshim.so in the test process; the example uses that way.)
    /// </summary>
    public sealed class SimLink : ITransmitter
    {
        private readonly Action<byte[], int> input;
        /// <summary>
        /// This holds bytes the device has answered that no read has taken yet. It is also the lock
        /// and monitor that readers wait on.
        /// </summary>
        private readonly Queue<byte> received = new Queue<byte>();
        private bool open;

        public SimLink(Action<byte[], int> input, Action<Action<byte[]>> connectOutput)
        {
            this.input = input;
            // The device receives this callback as its Output, so every reply it sends is appended
            // here.
            connectOutput(data =>
            {
                lock (received)
                {
                    foreach (var b in data) received.Enqueue(b);
                    Monitor.PulseAll(received);
                }
            });
        }

        public event EventHandler StatusChanged;
        public DeviceType DeviceType => DeviceType.SerialPort;
        /// <summary>
        /// A new Guid per instance keeps DeviceID unique, and the name and descriptions reuse it.
        /// </summary>
        public string DeviceID { get; } = "sim-" + Guid.NewGuid().ToString("N");
        public string DeviceName => DeviceID;
        public string SimpleDescription => DeviceID;
        public string CompleteDescription => DeviceID;
        public uint ReadTimeout { get; private set; } = 500;
        public uint WriteTimeout { get; private set; } = 500;
        public bool IsOpen => open;

        /// <summary>
        /// StatusChanged fires only when the open state actually changes; both Open and Close
        /// return true.
        /// </summary>
        public bool Open() { if (!open) { open = true; StatusChanged?.Invoke(this, EventArgs.Empty); } return true; }
        public bool Close() { if (open) { open = false; StatusChanged?.Invoke(this, EventArgs.Empty); } return true; }
        public void Dispose() => Close();

        public int ReadByte()
        {
            // The deadline is fixed once per byte, so waking without data only shortens the
            // remaining wait.
            var deadline = DateTime.Now.AddMilliseconds(ReadTimeout);
            lock (received)
            {
                while (received.Count == 0)
                {
                    var left = deadline - DateTime.Now;
                    // The method returns -1 when the time is up, or when the wait timed out with
                    // the queue still empty. A wake that finds the queue empty loops and waits out
                    // the rest.
                    if (left <= TimeSpan.Zero || !Monitor.Wait(received, left) && received.Count == 0) return -1;
                }
                return received.Dequeue();
            }
        }

        public int Read(out byte[] data, int length)
        {
            data = new byte[length];
            int n = 0;
            // Reading stops at the first byte that times out. The return value tells how many
            // bytes of data were filled, and the rest stay 0.
            for (int b; n < length && (b = ReadByte()) >= 0; n++) data[n] = (byte)b;
            return n;
        }

        public int Write(byte[] data, int offset, int length)
        {
            // The device receives its own array of exactly length bytes, taken from offset, so
            // reuse of the caller's buffer cannot alter it.
            var copy = new byte[length];
            Array.Copy(data, offset, copy, 0, length);
            input(copy, length);
            return length;
        }

        public int WriteByte(byte value) => Write(new[] { value }, 0, 1);
        /// <summary>
        /// Discards any replies not yet read.
        /// </summary>
        public bool FlushBuffer() { lock (received) received.Clear(); return true; }
        public void SetReadTimeout(uint timeout) => ReadTimeout = timeout;
        public void SetWriteTimeout(uint timeout) => WriteTimeout = timeout;
    }
}
