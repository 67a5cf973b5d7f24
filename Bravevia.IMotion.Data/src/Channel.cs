/*
 * Turns typed protocol requests into a byte-level exchange with a drive controller, and offers one
 * method per controller command on top of that exchange. Each command method builds a Tx object
 * and calls Request. Request serializes it, adds a leading length byte and a trailing checksum,
 * and runs the ENQ/EOT/ACK handshake in Transmit with retries. It then reshapes the reply into the
 * layout that Deserialize turns into an Rx object. A static history of round-trip times, keyed by
 * device type and ID, is shared by every Channel on that device, and each device's list is also
 * the lock that makes exchanges run one at a time. The retry count, locked request type and
 * adaptive sleep are per-instance state that some long operations change and then restore.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// The static history dictionary and the Adaptive switch are shared by all instances.
    /// Transmitter, Reattempt, LockedType, LastCommTick and sleepTimeout belong to one instance.
    /// Status reports Busy when no exchange has succeeded for longer than the larger of 5000 ms and
    /// the read timeout: with a 500 ms read timeout the limit is 5000 ms, with 50000 ms it is 50000
    /// ms.
    /// </summary>
    public class Channel : IChannel
    {

        /// <summary>
        /// 各通讯实例的报文耗时记录
        /// </summary>
        private static readonly Dictionary<(DeviceType type, string id), List<(double elapsed, bool timeout)>> elapseds = new Dictionary<(DeviceType type, string id), List<(double elapsed, bool timeout)>>();

        /// <summary>
        /// 启用自适应算法
        /// </summary>
        public static bool Adaptive = true;

        /// <summary>
        /// Handshake control bytes used by Transmit. The host opens with ENQ and expects EOT. The
        /// controller acknowledges the frame with ACK and announces its reply with ENQ. The host
        /// answers EOT, then sends ACK for a good reply or NAK on a checksum mismatch.
        /// </summary>
        private const byte ENQ = 0x05;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;

        /// <summary>
        /// 通讯错误
        /// </summary>
        public const byte ERROR = 0x00;
        
        /// <summary>
        /// Maps the code produced by SendFirmwareFrame to a message. -2 is what SendFirmwareFrame
        /// reports when no reply arrived. Other codes are the device error byte sign-extended
        /// through sbyte. Any code missing from the table gets the unknown-error text.
        /// </summary>
        internal static string GetUpgradeErrorMessage(int code)
        {
            Dictionary<int, string> codeMessages = new Dictionary<int, string>
            {
                [-2] = "非期望的数据包",
                [-1] = "校验错误",
                [0] = "正常",
                [1] = "镜像数据错误",
                [2] = "擦除或写入镜像数据失败",
                [0x20] = "进入BOOT模式失败",
            };
            return codeMessages.TryGetValue(code, out var m) ? m : "未知错误";
        }


        /// <summary>
        /// Records one round-trip time at the head of the shared history and may switch this
        /// instance to a 1 ms pre-send sleep. An exchange counts as a timeout when it took within
        /// 20 ms of the read timeout: with a 500 ms read timeout, 480 ms or more counts. The caller
        /// must hold the list's lock.
        /// </summary>
        private void SetElapsed(List<(double elapsed, bool timeout)> elapseds, double elapsed)
        {
            bool timeout = elapsed >= Transmitter.ReadTimeout - 20;
            // A timeout is never recorded into an empty history, so a freshly cleared list always
            // starts with a successful exchange.
            if (!timeout || elapseds.Count > 0)
            {
                elapseds.Insert(0, (elapsed, timeout));
            }

            // Newest entries sit at index 0, so removing index 1000 drops the oldest, and the list
            // never grows past 1000 entries.
            while (elapseds.Count > 1000)
            {
                elapseds.RemoveAt(1000);
            }
            // Only evaluated while the sleep is still 0 and more than 20 samples exist. Nothing in
            // this class sets sleepTimeout back to 0, so the switch is one-way for the life of the
            // instance.
            if (sleepTimeout == 0 && elapseds.Count > 20)
            {
                // Reassigning the parameter only narrows the counting to the 20 newest samples;
                // the shared list keeps all its entries.
                elapseds = elapseds.Take(20).ToList();
                int success = elapseds.Count(p => !p.timeout);
                int failed = elapseds.Count(p => p.timeout);
                // Example: 18 successes and 2 timeouts among the newest 20 turn the sleep on. A
                // single timeout does not, and neither do 20 timeouts with no success.
                if (success > 0 && failed >= 2)
                {
                    sleepTimeout = 1;
                }
            }
        }

        /// <summary>
        /// 通讯管理器
        /// </summary>
        public ITransmitter Transmitter { get; private set; }
        /// <summary>
        /// 通道状态
        /// </summary>
        public ChannelStatus Status => Transmitter.IsOpen ? (System.Environment.TickCount - LastCommTick > Math.Max(5000, Transmitter.ReadTimeout) ? ChannelStatus.Busy : ChannelStatus.Open) : ChannelStatus.Close;
        /// <summary>
        /// 锁定通讯类型
        /// </summary>
        public Type LockedType { get; set; }
        /// <summary>
        /// 重试次数
        /// </summary>
        public int Reattempt { get; set; } = 2;

        /// <summary>
        /// 上次通讯时间
        /// </summary>
        public int LastCommTick { get; private set; } = Environment.TickCount;
        /// <summary>
        /// Milliseconds slept before each attempt while Adaptive is on. It starts at 0 and only
        /// SetElapsed raises it, to 1.
        /// </summary>
        private int sleepTimeout = 0;


        /// <summary>
        /// IMotion报文通道实例
        /// </summary>
        public Channel(ITransmitter transmitter)
        {
            // Rejecting null here lets every other member dereference Transmitter without checks.
            this.Transmitter = transmitter ?? throw new ArgumentNullException(nameof(transmitter));
            // The history is keyed only by device type and ID, so a new Channel on the same device
            // wipes the samples gathered by earlier instances, while their own sleepTimeout values
            // stay as they were.
            var history = GetElapseds(Transmitter);
            // Request holds this same lock for a whole exchange, so clearing waits until any
            // exchange in progress on this device has finished.
            lock (history)
            {
                history.Clear();
            }
        }

        /// <summary>
        /// 同步
        /// </summary>
        public TProtocolBaseRx Request<TProtocolBaseTx, TProtocolBaseRx>(TProtocolBaseTx protocol, uint timeout)
            where TProtocolBaseTx : ProtocolBaseTx
            where TProtocolBaseRx : ProtocolBaseRx
        {
            try
            {
                // The timeout applies to this one request. Afterwards it is reset to 500 rather
                // than to its earlier value, so any read timeout a caller set before this call is
                // lost.
                Transmitter.SetReadTimeout(timeout);
                return Request<TProtocolBaseTx, TProtocolBaseRx>(protocol);
            }
            finally
            {
                Transmitter.SetReadTimeout(500);
            }
        }

        /// <summary>
        /// 同步
        /// </summary>
        public TProtocolBaseRx Request<TProtocolBaseTx, TProtocolBaseRx>(TProtocolBaseTx protocol)
            where TProtocolBaseTx : ProtocolBaseTx
            where TProtocolBaseRx : ProtocolBaseRx
        {
            try
            {
                // Request returns null in three cases: the channel is locked to another type, the
                // port cannot be opened, or every attempt failed. Those cases and an empty reply
                // all yield default, which is null under the ProtocolBaseRx class constraint.
                var bytes = Request(protocol);
                return bytes == null || bytes.Length == 0 ? default(TProtocolBaseRx) : Deserialize<TProtocolBaseRx>(bytes);
            }
            catch (Exception ex)
            {
                // Exceptions from serializing, transmitting or deserializing are logged and turned
                // into a null result. Callers therefore see null instead of an exception from this
                // overload.
                LogHelper.Error($"收发数据错误", ex.GetBaseMessage(), LogLevel.Error);
                return default(TProtocolBaseRx);
            }
        }

        /// <summary>
        /// 同步
        /// </summary>
        public byte[] Request<TProtocolBaseTx>(TProtocolBaseTx protocol)
            where TProtocolBaseTx : ProtocolBaseTx
        {
            // While ZeroingEncoder has set LockedType, requests with a different Tx type argument
            // return null at once without touching the port. The check uses the generic type
            // argument, not the runtime type, so a call made with ProtocolBaseTx as the argument
            // is compared as ProtocolBaseTx.
            if (LockedType != null && LockedType != typeof(TProtocolBaseTx))
            {
                return null;
            }

            // The per-device list doubles as the lock, so exchanges from any Channel with the same
            // device type and ID run one at a time.
            var elapseds = GetElapseds(Transmitter.DeviceType, Transmitter.DeviceID);
            lock (elapseds)
            {
                // A closed transmitter is reopened on demand. Its timing history is cleared first
                // so the adaptive check starts again from fresh samples.
                if (!Transmitter.IsOpen)
                {
                    elapseds.Clear();
                    if (!Transmitter.Open())
                    {
                        return null;
                    }
                }
                var bytearray = protocol.Serialize();

                // Frame layout is a length byte, the serialized bytes, then a checksum; the length
                // byte holds the serialized length minus 2. For 6 serialized bytes the frame is 8
                // bytes long: buffTx[0] = 4, and buffTx[7] holds the checksum computed over
                // buffTx[0..6].
                var buffTx = new byte[bytearray.Length + 2];
                buffTx[0] = (byte)(bytearray.Length - 2);
                Array.ConstrainedCopy(bytearray, 0, buffTx, 1, bytearray.Length);
                buffTx[buffTx.Length - 1] = CalcCheckCode(buffTx, 0, buffTx.Length - 1);

                // Reattempt counts retries, so the default 2 allows three attempts in all.
                // UpgradeFirmware sets it to 0 for a single attempt.
                for (int i = 0; i <= Reattempt; i++)
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Restart();
                    // With Adaptive off, each attempt sleeps a fixed 1 ms. With it on, the
                    // instance's sleepTimeout is used, which stays 0 until SetElapsed raises it.
                    var st = Adaptive ? sleepTimeout : 1;
                    Thread.Sleep(st);
                    var result = Transmit(buffTx, out var buffRx, out var message);
                    sw.Stop();
                    // Failed attempts are timed too; that is how timeouts reach the adaptive
                    // check. The measured time includes the pre-send sleep.
                    SetElapsed(elapseds, Math.Round(sw.Elapsed.TotalMilliseconds, 4));
                    if (result)
                    {
                        // LastCommTick is refreshed only on success, and that is what keeps Status
                        // from reporting Busy.
                        LastCommTick = Environment.TickCount;
                        // buffRx is length byte, payload, checksum. The output drops the length
                        // and the checksum and moves the byte just before the checksum into index
                        // 2 with its top bit cleared. For a 9-byte buffRx the result has 7 bytes:
                        // buffRx[1], buffRx[2], buffRx[7] & 0x7F, then buffRx[3..6].
                        var buffDeserialize = new byte[buffRx.Length - 2];
                        buffDeserialize[0] = buffRx[1];
                        buffDeserialize[1] = buffRx[2];
                        buffDeserialize[2] = (byte)(buffRx[buffRx.Length - 2] & 0x7F);
                        Array.ConstrainedCopy(buffRx, 3, buffDeserialize, 3, buffDeserialize.Length - 3);
                        return buffDeserialize;
                    }
                    // 记录重试日志
                    LogHelper.Error($"{Transmitter.SimpleDescription}|{buffTx[2] & 0xF}.{(buffTx[2] >> 4)}|{i}次|{message}|{string.Join(",", buffTx)}", LogLevel.Error);
                }
                // Reached only after every attempt has failed, each failure already logged with
                // its attempt index and the sent frame.
                return null;
            }
        }

        /// <summary>
        /// 发送
        /// </summary>
        /// <param name="buffTx">发送缓冲区</param>
        /// <param name="buffRx">接收缓冲区</param>
        /// <param name="message">错误描述</param>
        /// <returns></returns>
        protected virtual bool Transmit(byte[] buffTx, out byte[] buffRx, out string message)
        {
            // Runs one complete exchange and reports the failed step through message; the number
            // at the start of each message identifies that step. An override must return a buffRx
            // of at least five bytes on success, because Request copies buffRx.Length - 5 bytes
            // from it. After the length read, failures return with a partly filled buffRx.
            buffRx = null;
            message = null;
            // Leftover bytes from an abandoned exchange are flushed so that the first byte read
            // answers this ENQ.
            Transmitter.FlushBuffer();
            // 1 先发送ENQ，控制器应答 EOT
            Transmitter.WriteByte(ENQ);
            // Any value other than EOT fails the handshake and is shown in the message.
            var cmd = Transmitter.ReadByte();
            if (cmd != EOT)
            {
                message = $"2：握手失败！（{cmd}）";
                return false;
            }
            // 2 发送报文
            Transmitter.Write(buffTx, 0, buffTx.Length);
            // The controller must first acknowledge the frame with ACK and then, as a separate
            // byte, announce its reply with ENQ. Only then does the host answer EOT and read the
            // reply.
            cmd = Transmitter.ReadByte();
            if (cmd != ACK)
            {
                message = $"4：发送失败！（{cmd}）";
                return false;
            }
            cmd = Transmitter.ReadByte();
            if (cmd != ENQ)
            {
                message = $"5：握手失败！（{cmd}）";
                return false;
            }
            // 3 接收方回复EOT
            Transmitter.WriteByte(EOT);
            // 4 接收数据
            var length = Transmitter.ReadByte();
            // Any value below 1 is rejected, zero included, so the reply buffer is never shorter
            // than five bytes.
            if (length < 1)
            {
                message = $"7：长度错误！（{length}）";
                return false;
            }
            // The reply carries its length L as the first byte, followed by L + 3 more bytes, the
            // last of them the checksum. For L = 5 the buffer holds 9 bytes: 8 are read, and the
            // checksum over buffRx[0..7] is compared with buffRx[8].
            buffRx = new byte[length + 4];
            buffRx[0] = (byte)length;
            length = length + 4 - 1;
            var lengthRead = Transmitter.Read(out var bytearray, length);
            // A short read fails the exchange without sending NAK.
            if (lengthRead < length)
            {
                message = $"8：长度不匹配！（{length}，{lengthRead}）";
                return false;
            }
            Array.Copy(bytearray, 0, buffRx, 1, length);
            var checkCode = CalcCheckCode(buffRx, 0, length);
            // Only a checksum mismatch is answered with NAK; the other failures return without
            // signalling the controller.
            if (checkCode != buffRx[length])
            {
                message = $"9：校验错误！";
                Transmitter.WriteByte(NAK);
                return false;
            }
            // The final ACK confirms receipt of a good reply before Request reshapes it.
            Transmitter.WriteByte(ACK);
            return true;
        }

        /// <summary>
        /// 计算校验码
        /// </summary>
        private byte CalcCheckCode(byte[] buff, int start = 0, int end = -1)
        {
            // end is an exclusive bound, and -1 means the whole buffer. The sum wraps at 256 and
            // the result is its two's-complement negation, so the covered bytes plus the checksum
            // add to 0 modulo 256. A sum of 0x37 gives 0xC9, and 0x37 + 0xC9 = 0x100.
            int length = end == -1 ? buff.Length : end;
            byte checkCode = 0;
            for (int i = start; i < length; i++)
            {
                checkCode += buff[i];
            }
            return (byte)(~checkCode + 1);
        }

        /// <summary>
        /// 解析报文
        /// </summary>
        /// <typeparam name="T">输出类型</typeparam>
        /// <param name="bytearray">待解析的数据</param>
        private T Deserialize<T>(byte[] bytearray) where T : ProtocolBaseRx
        {
            try
            {
                // Types implementing IDeserialize parse the bytes themselves.
                // Activator.CreateInstance needs a public parameterless constructor on them.
                if (typeof(IDeserialize).IsAssignableFrom(typeof(T)))
                {
                    var obj = Activator.CreateInstance(typeof(T)) as IDeserialize;
                    obj.Deserialize(bytearray);
                    return (T)obj;
                }

                // Other types are marshalled as fixed layouts: the bytes go into unmanaged memory
                // at least Marshal.SizeOf(T) long and are copied into a new instance.
                int length = bytearray.Length;
                int expectedLength = Marshal.SizeOf(typeof(T));
                // A short reply is only logged. The buffer is zero-padded up to the struct size,
                // so missing trailing fields read as zero, and bytes beyond the struct size are
                // not read.
                if (length < expectedLength)
                {
                    LogHelper.Info($"解析错误：类型：{typeof(T).FullName}，预期长度：{expectedLength}，实际长度：{length} ", LogLevel.Information);
                }
                var buffer = new byte[Math.Max(length, expectedLength)];
                Array.Copy(bytearray, 0, buffer, 0, length);
                // The unmanaged block is freed in finally, so a marshalling exception does not
                // leak it.
                var ptr = Marshal.AllocHGlobal(buffer.Length);
                object obj2;
                try
                {
                    Marshal.Copy(buffer, 0, ptr, buffer.Length);
                    obj2 = Marshal.PtrToStructure(ptr, typeof(T));
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
                return (T)obj2;
            }
            catch (Exception ex)
            {
                // Failures in either path are logged and returned as null, which callers treat the
                // same as no reply.
                LogHelper.Error("报文解析失败", ex.GetChainMessage(" => "), LogLevel.Error);
                return default(T);
            }
        }

        /// <summary>
        /// 读取软件版本
        /// </summary>
        /// <param name="softwareVersion">软件版本</param>
        /// <param name="bootVersion">启动版本</param>
        public bool ReadSoftwareVersion(out DriverVersion softwareVersion, out BootVersion bootVersion)
        {

            // The reshaped reply length selects the layout: 5 bytes carry a boot version, 7 a
            // two-part DSP and FPGA version, and 9 a three-part version. Any other length, a null
            // reply, or an error code other than EC_OK returns false with both outputs null.
            softwareVersion = null;
            bootVersion = null;
            var bytes = Request(new ReadDriveSoftVersionTx());
            if (bytes == null)
            {
                return false;
            }
            if (bytes.Length == 5)
            {
                var dataRx = Deserialize<ReadDriverSoftBootVerRx>(bytes);
                if (dataRx != null && dataRx.ErrorCode == ErrorCode.EC_OK)
                {
                    bootVersion = new BootVersion
                    {
                        Version = $"{dataRx.High}.{dataRx.Low}",
                    };
                    return true;
                }
            }
            if (bytes.Length == 7)
            {
                var dataRx = Deserialize<ReadLowDriverSoftNotBootVerRx>(bytes);
                if (dataRx != null && dataRx.ErrorCode == ErrorCode.EC_OK)
                {
                    softwareVersion = new DriverVersion();
                    // Minor numbers are padded to two digits, so DspHigh 2 and DspLow 5 give
                    // "2.05".
                    softwareVersion.DSP = $"{dataRx.DspHigh}.{dataRx.DspLow:00}";
                    // When the high nibble of FpgaHigh is zero, the two bytes are major and minor.
                    // Otherwise they form a 16-bit value split into 4, 8 and 4 bits: 0x12 and 0x34
                    // give 0x1234, printed as "1.35.4" because 0x23 is 35.
                    if (0 == (dataRx.FpgaHigh & 0xF0))
                    {
                        softwareVersion.FPGA = $"{dataRx.FpgaHigh}.{dataRx.FpgaLow:00}";
                    }
                    else
                    {
                        ushort fpgaVersion = (ushort)((dataRx.FpgaHigh << 8) + dataRx.FpgaLow);
                        softwareVersion.FPGA = $"{fpgaVersion >> 12}.{(fpgaVersion >> 4) & 0xFF:00}.{fpgaVersion & 0xF}";
                    }
                    return true;
                }

            }
            if (bytes.Length == 9)
            {
                var dataRx = Deserialize<ReadDriverSoftNonBootVerRx>(bytes);
                if (dataRx != null && dataRx.ErrorCode == ErrorCode.EC_OK)
                {
                    // When all three DSP bytes are 0xFF, the call succeeds with both outputs null.
                    // GetDeviceInfo then treats the device as a test fixture.
                    if (0xFF == (dataRx.DspHigh & dataRx.DspLow & dataRx.DspDbg & dataRx.DspHigh & dataRx.DspLow & dataRx.DspDbg))
                    {
                        return true;
                    }
                    softwareVersion = new DriverVersion();
                    softwareVersion.DSP = $"{dataRx.DspHigh}.{dataRx.DspLow:00}.{dataRx.DspDbg}";
                    // With FpgaHigh zero, FpgaLow and FpgaDbg are packed as 8 and 4 bits and
                    // printed as major.minor. FpgaLow 0x10 and FpgaDbg 5 give 0x105, shown as
                    // "1.05".
                    if (dataRx.FpgaHigh == 0)
                    {
                        ushort fpgaVersion = (ushort)((dataRx.FpgaHigh << 12) + (dataRx.FpgaLow << 4) + dataRx.FpgaDbg);
                        softwareVersion.FPGA = $"{fpgaVersion >> 8}.{(fpgaVersion & 0xFF):00}";
                    }
                    else
                    {
                        softwareVersion.FPGA = $"{dataRx.FpgaHigh}.{dataRx.FpgaLow:00}.{dataRx.FpgaDbg}";
                    }
                    return true;
                }
            }
            // Reached for unrecognized lengths, and for a recognized length whose error code is
            // not EC_OK.
            return false;
        }

        /// <summary>
        /// 升级固件
        /// </summary>
        /// <param name="firmware">固件信息</param>
        /// <param name="popProgress">进度回调delegate(UpgradeProgress progress)</param>
        /// <param name="sender">调用者</param>
        public bool UpgradeFirmware(Firmware firmware, Action<UpgradeProgress> popProgress = null, object sender = null)
        {
            // One UpgradeProgress object is reused for every callback, so a callback that keeps
            // the reference sees it change afterwards.
            UpgradeProgress up = new UpgradeProgress { Message = "正常", Tag = sender };
            try
            {
                popProgress?.Invoke(up);
                // A null image fails before any frame is sent. The finally block still reports
                // Failed and restores the retry count, the read timeout and the normal baud rate.
                var dataSource = firmware.GetProcessData();
                if (dataSource == null)
                {
                    up.Status = UpgradeStatus.Failed;
                    up.Message = "固件文件格式错误";
                    return false;
                }
                up.Length = dataSource.Length;
                up.Position = 0;
                int position = 0;
                // The first frame is always 16 bytes long, whatever FrameLength is. The image must
                // therefore hold at least 16 bytes, or Array.Copy throws and the exception leaves
                // the method after the finally block.
                byte[] data = new byte[16];
                // The upgrade baud rate is used only when it is configured and the controller
                // accepts it. The 100 ms pause is taken only after a successful switch.
                if (firmware.UpdatingBaudRate > 0 && SetBaudRate(firmware.UpdatingBaudRate))
                {
                    Thread.Sleep(100);
                }
                // The first frame, reported under the Erasing status, gets one attempt and a 50000
                // ms read timeout. From the second frame on, the end of the loop body sets 2
                // retries and 500 ms again.
                Reattempt = 0;

                Transmitter.SetReadTimeout(50000);
                up.Status = UpgradeStatus.Erasing;
                popProgress?.Invoke(up);
                do
                {
                    // position advances by the length of the frame just copied, so after the last
                    // frame it equals the image length.
                    Array.Copy(dataSource, position, data, 0, data.Length);
                    position += data.Length;
                    popProgress?.Invoke(up);

                    if (SendFirmwareFrame((byte)firmware.Code, data, data.Length, out var errorCode))
                    {
                        up.Status = UpgradeStatus.Sending;
                        up.Position = position;
                        // Progress is a percentage, and the message counts whole kilobytes by
                        // integer division: 20000 of 50000 bytes shows 40 and "19KB/48KB".
                        up.Progress = position * 100.0 / dataSource.Length;
                        up.Message = $"{position / 1024}KB/{dataSource.Length / 1024}KB";
                        popProgress?.Invoke(up);
                    }
                    else
                    {
                        // Status and message are set here; the callback that reports them runs in
                        // finally.
                        up.Status = UpgradeStatus.Failed;
                        up.Message = GetUpgradeErrorMessage(errorCode);
                        return false;
                    }
                    // The next frame is the smaller of FrameLength and what remains, and nothing
                    // remaining ends the loop. With 48 bytes and FrameLength 16, frames of 16, 16
                    // and 16 are sent, then 0 stops.
                    data = new byte[Math.Min(firmware.FrameLength, dataSource.Length - position)];
                    Reattempt = 2;
                    Transmitter.SetReadTimeout(500);
                } while (data.Length > 0);
                up.Status = UpgradeStatus.Success;
                up.Progress = 100;
                up.Message = null;
                return true;
            }
            finally
            {
                // The callback runs once more on every exit, after success, failure or an
                // exception, with the state as it stands at that point.
                popProgress?.Invoke(up);
                Reattempt = 2;
                Transmitter.SetReadTimeout(500);
                // The normal baud rate is applied whenever it is configured, even if the upgrade
                // rate was never set.
                if(firmware.NormalBaudRate > 0)
                {
                    SetBaudRate(firmware.NormalBaudRate);
                }
            }
        }

        /// <summary>
        /// 发送固件数据
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="data">数据域数据，512字节</param>
        /// <param name="length">长度</param>
        /// <param name="errorCode"></param>
        public bool SendFirmwareFrame(byte type, byte[] data, int length, out int errorCode)
        {
            EmptyProtocolRx  rx = Request<SendFirmwareFrameTx,EmptyProtocolRx>(new SendFirmwareFrameTx(type, data, length));
            // No reply gives -2. Otherwise the device error byte is sign-extended through sbyte,
            // so codes of 0x80 and above become negative. Only 0 counts as success.
            errorCode = rx == null ? -2 : (sbyte)rx.ErrorCode;
            return errorCode == 0;
        }

        /// <summary>
        /// 重置软件
        /// </summary>
        /// <param name="isBootMode">是否进入BOOT模式</param>
        /// <param name="waitTime">等待重连时间</param>
        public bool ResetSoftware(bool isBootMode, int waitTime = 5000)
        {
            var resetSoftware = Request<ResetSoftwareTx, EmptyProtocolRx>(new ResetSoftwareTx(isBootMode));
            // No reply, or a non-zero error code, aborts before any waiting.
            if (!(resetSoftware != null && (sbyte)resetSoftware.ErrorCode == 0))
            {
                return false;
            }
            // The wait is at least 2000 ms, even if a smaller waitTime is passed.
            Thread.Sleep(Math.Max(2000, waitTime));
            // 重连后，检查连接是否正常、波特率是否匹配
            if (Transmitter is IBaudRateTransmitter transmitter)
            {
                // The port is reopened after the reset and before probing.
                Transmitter.Close();
                Transmitter.Open();

                // The current baud rate is tried first, then each configured rate once, with
                // duplicates removed. A current rate of 115200 with configured rates 9600 and
                // 115200 gives the order 115200, 9600, and baudRates[0] is always the rate in use
                // before probing.
                var baudRates = new[] { transmitter.BaudRate }.Concat(transmitter.BaudRates).Distinct().ToArray();
                for (int i = 0; i < baudRates.Length; i++)
                {
                    DeviceInfo deviceInfo;
                    // The first rate at which GetDeviceInfo gets a version reply decides the
                    // result. It is true when the device does not report its boot state or reports
                    // the requested mode, and false when it reports the other mode.
                    if (transmitter.SetBaudRate(baudRates[i]) && (deviceInfo = GetDeviceInfo()) != null && !deviceInfo.UnknownBaudRate)
                    {
                        return !deviceInfo.IsBoot.HasValue || deviceInfo.IsBoot.Value == isBootMode;
                    }
                }
                // If no rate answered, the transmitter goes back to the rate it had before
                // probing.
                transmitter.SetBaudRate(baudRates[0]);
                return false;
            }
            // Transmitters without baud-rate control get no check after the reset.
            return true;
        }

        /// <summary>
        /// 读取轴地址
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出轴地址信息</param>
        public bool ReadAxisAddress(byte axis, out AxisAddress result)
        {
            var rx = Request<ReadAxisAddressTx, ReadAxisAddressRx>(new ReadAxisAddressTx(axis));
            result = rx?.AxisAddress;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取驱动器型号
        /// </summary>
        /// <param name="result">输出驱动器型号信息</param> 
        public bool ReadDriverModel(out DriverModel result)
        {
            var rx = Request<ReadDriveModelDataTx, ReadDriveModelDataRx>(new ReadDriveModelDataTx());
            result = rx?.DriveModel;
            // Error code 0x20 counts as success alongside 0, and result then holds whatever model
            // data that reply carried.
            return (rx != null && (sbyte)rx.ErrorCode == 0) || rx?.ErrorCode == (ErrorCode)0x20;
        }

        /// <summary>
        /// 读取电机型号
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出电机型号</param>
        public bool ReadMotorModel(byte axis, out MotorModel result)
        {
            var rx = Request<ReadMotorModelTx, ReadMotorModelRx>(new ReadMotorModelTx(axis));
            result = rx?.MotorModel;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取寄存器区域
        /// </summary>
        /// <param name="driveModel">驱动器型号</param>
        /// <param name="result">寄存器信息</param> 
        public bool ReadRegisterInfo(string driveModel, out RegisterInfo result)
        {
            try
            {
                // Any exception from the configuration lookup or the read becomes false with a
                // null result.
                DriveConfigItem driveModelInfo = DriveConfig.GetDriveModel(driveModel);
                return ReadRegisterInfo(driveModelInfo, out result);
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// 读取寄存器区域
        /// </summary>
        /// <param name="item">驱动器型号</param>
        /// <param name="result">寄存器信息</param> 
        public bool ReadRegisterInfo(DriveConfigItem item, out RegisterInfo result)
        {
            if (item == null)
            {
                result = null;
                return false;
            }
            // A register map with at least four entries lets the four values be read from EEPROM,
            // and all four reads must succeed.
            if (item.Register != null && item.Register.Count >= 4)
            {
                if (ReadRegisterValue(RegisterItem.Count, out var pCount) && ReadRegisterValue(RegisterItem.PositionOffset, out var pOffset) && ReadRegisterValue(RegisterItem.ServoBase, out var pBase) && ReadRegisterValue(RegisterItem.AssemblyType, out var pType))
                {
                    result = new RegisterInfo(pCount, pOffset, pBase, pType);
                    return true;
                }
            }
            // The dedicated register-info command is the fallback when the map is missing or too
            // small, or when any EEPROM read failed.
            var rx = Request<ReadRegisterInfoTx, ReadRegisterInfoRx>(new ReadRegisterInfoTx());
            result = rx?.RegisterInfo ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;

            // Looks up one item's address, whose three parts are passed as axis, class and
            // subclass to ReadParameterEEPValue. A missing key fails with -1, and a failed read
            // leaves int.MaxValue.
            bool ReadRegisterValue(RegisterItem registerItem, out int value)
            {
                value = -1;
                return item.Register.TryGetValue(registerItem, out var address) && ReadParameterEEPValue(address.Item1, address.Item2, address.Item3, out value);
            }
        }

        /// <summary>
        /// 读取龙门多轴配置
        /// </summary>
        /// <param name="result">输出龙门多轴配置信息</param>
        public bool ReadGantryAxisConfig(out GantryConfig result)
        {
            // The Tx type argument is ProtocolBaseTx, so this request is refused while
            // ZeroingEncoder has locked the channel.
            var rx = Request<ProtocolBaseTx, GantryAxisConfigRx>(new EmptyProtocolTx(CommandCode.ReadGantryAxisConfig));
            result = rx?.Value ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取基础参数
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出基础参数</param>
        public bool ReadBaseValue(byte axis, out BaseValue result)
        {
            var rx = Request<ReadBaseValueTx, ReadBaseValueRx>(new ReadBaseValueTx(axis));
            result = rx?.Info;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 设置控制器通信波特率
        /// </summary>
        /// <param name="baudRate">波特率</param>
        public bool SetBaudRate(int baudRate)
        {
            var tx = new Int32ProtocolTx(CommandCode.SetBaudRate, baudRate);
            var rx = Request<Int32ProtocolTx, Int32ProtocolRx>(tx);
            // The local transmitter switches only after the controller accepted the new rate. If
            // that local switch fails, the result is false although the controller replied with
            // success. Transmitters without baud-rate control succeed on the reply alone.
            return rx != null && (sbyte)rx.ErrorCode == 0 && (!(Transmitter is IBaudRateTransmitter transmitter) || transmitter.SetBaudRate((uint)baudRate));
        }

        /// <summary>
        /// 读取轴名称
        /// </summary>
        /// <param name="axis">轴索引号</param>
        public bool ReadAxisName(byte axis, out string name)
        {
            var rx = Request<ProtocolBaseTx, ObjectProtocolRx<AxisName>>(new EmptyProtocolTx(CommandCode.ReadAxisName, axis));
            // A reply without a name object yields a null name.
            name = rx?.Value?.GetName();
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 写入轴名称
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="name">轴名称</param>
        public bool WriteAxisName(byte axis, string name)
        {
            var tx = new ObjectProtocolTx(CommandCode.WriteAxisName, axis)
                .EnqueueByte(0x01)
                .EnqueueObject(new AxisName(name));
            var rx = Request<ObjectProtocolTx, EmptyProtocolRx>(tx);

            // The first send carries step 0x01. While the controller answers
            // PROTECTION_CONTROL_PARAM, the same name is sent again with step 0x02 every 50 ms for
            // up to 3 seconds, and the last reply decides the result.
            DateTime timeoutDatetime = DateTime.Now.AddSeconds(3.0);
            while (DateTime.Now < timeoutDatetime && rx?.ErrorCode == ErrorCode.PROTECTION_CONTROL_PARAM)
            {
                Thread.Sleep(50);
                tx = new ObjectProtocolTx(CommandCode.WriteAxisName, axis)
                    .EnqueueByte(0x02)
                    .EnqueueObject(new AxisName(name));
                rx = Request<ObjectProtocolTx, EmptyProtocolRx>(tx);
            }
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 写入报警屏蔽位
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="data">屏蔽位信息，256字节</param>
        public bool WriteAlarmMasks(byte axis, byte[] data)
        {
            // The current mask block is read first only to learn its length. data must be at least
            // that long or Array.Copy throws, and extra bytes are not sent. A failed read returns
            // false without writing.
            var masks = Request<ProtocolBaseTx, ReadAlarmMasksRx>(new EmptyProtocolTx(CommandCode.ReadAlarmMasks, axis));
            if (masks != null && (sbyte)masks.ErrorCode == 0 && masks.Data != null)
            {
                byte[] bytes = new byte[masks.Data.Length];
                Array.Copy(data, 0, bytes, 0, bytes.Length);
                var tx = new WriteAlarmMasksTx(axis) { Data = bytes };
                var rx = Request<WriteAlarmMasksTx, EmptyProtocolRx>(tx);
                return rx?.ErrorCode == ErrorCode.EC_OK;
            }
            return false;
        }

        /// <summary>
        /// 写入报警屏蔽位
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="maskCodes">要写入的报警屏蔽位</param>
        public bool WriteAlarmMask(byte axis, params int[] maskCodes)
        {
            // Builds a 256-bit block in which only the listed codes are set; the write replaces
            // the whole block. Code n sets bit n % 8 of byte n / 8, so code 13 sets 0x20 in byte
            // 1. Codes of 256 or more index past the array. Duplicates are harmless, and null
            // sends a block with every bit clear.
            byte[] masks = new byte[32];
            for (int i = 0; maskCodes != null && i < maskCodes.Length; i++)
            {
                int bindex = maskCodes[i] / 8;
                int move = maskCodes[i] % 8;
                masks[bindex] |= (byte)(1 << move);
            }
            return WriteAlarmMasks(axis, masks);
        }

        /// <summary>
        /// 读取报警屏蔽位
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出报警屏蔽位定义</param>
        public bool ReadAlarmMasks(byte axis, out int[] result)
        {
            var rx = Request<ProtocolBaseTx, ReadAlarmMasksRx>(new EmptyProtocolTx(CommandCode.ReadAlarmMasks, axis));
            // The masks are decoded only from a non-null reply; result is null otherwise.
            result = rx?.GetAlarmMasks() ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 写电机序列号
        /// 本参数只在BOOT模式下有效
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="motorSn">序列号</param>
        public bool WriteMotorSerialNo(byte axis, MotorSn motorSn)
        {
            var tx = new MotorSnTx(axis, motorSn);
            // Uses an 8000 ms read timeout for this request; the timeout overload then resets it
            // to 500 ms.
            var rx = Request<MotorSnTx, EmptyProtocolRx>(tx, 8000);
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        ///     写驱动序列号
        ///     本参数只在BOOT模式下有效
        ///     在BOOT模式下不循环调用时,写入序列号必须同一条消息多次执行,否则不生效.
        /// </summary>
        /// <param name="driverSn">序列号</param>
        /// <param name="result">操作返回码</param>
        public bool WriteDriverSerialNo(DriverSn driverSn, out ErrorCode result)
        {
            // driverSn is changed in place: Step is 1 for the first send and 2 for each retry, and
            // it keeps its last value after return. Retries run every 50 ms for up to 10 seconds
            // while PROTECTION_CONTROL_PARAM comes back.
            driverSn.Step = 1;
            var rx = Request<DriverSnTx, EmptyProtocolRx>(new DriverSnTx(driverSn));
            var timeout = DateTime.Now.AddSeconds(10.0);
            while (DateTime.Now < timeout && rx?.ErrorCode == ErrorCode.PROTECTION_CONTROL_PARAM)
            {
                Thread.Sleep(50);
                driverSn.Step = 2;
                rx = Request<DriverSnTx, EmptyProtocolRx>(new DriverSnTx(driverSn));
            }
            // No reply at all is reported as EC_NOT_EXCEPTION_PACKAGE.
            result = rx?.ErrorCode ?? ErrorCode.EC_NOT_EXCEPTION_PACKAGE;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 写控制板序列号
        /// </summary>
        /// <param name="code">镜像数据内容，16字节</param>
        /// <param name="step">步骤，0x01：确定，0x02：执行</param>
        /// <param name="result">操作返回码</param>
        public bool WriteRegisterInfo(byte[] code, byte step, out int result)
        {
            var tx = new WriteRegisterInfoTx(code, step);
            var rx = Request<WriteRegisterInfoTx, EmptyProtocolRx>(tx, 3000);
            // -2 means no reply within the 3000 ms read timeout; other values are the
            // sign-extended device error byte.
            result = rx == null ? -2 : (sbyte)rx.ErrorCode;
            return result == 0;
        }

        /// <summary>
        /// 写轴地址
        /// 适合少轴控制器为NetCAN轴分配地址
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="address">轴地址</param>
        public bool WriteAxisAddress(byte axis, uint address)
        {
            // The address is cast to short, so only its low 16 bits are sent: 70000 becomes 4464.
            var tx = new WriteAxisAddressTx(axis, (short)address);
            var rx = Request<WriteAxisAddressTx, EmptyProtocolRx>(tx);
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 写龙门多轴配置
        /// 只对NetCAN轴有效
        /// </summary>
        /// <param name="gantry">龙门配置信息</param>
        public bool WriteGantryAxisConfig(GantryConfig gantry)
        {
            var tx = new WriteGantryAxisTx(gantry);
            var rx = Request<WriteGantryAxisTx, EmptyProtocolRx>(tx);
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取伺服状态信息
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出伺服状态信息</param>
        public bool ReadServoStatus(byte axis, out ServoStatus result)
        {
            var rx = Request<ReadServoStatusTx, ServoStatusRx>(new ReadServoStatusTx(axis));
            result = rx?.Status ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取指令脉冲
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出指令脉冲</param>
        public bool ReadCmdPulse(byte axis, out int result)
        {
            var rx = Request<ProtocolBaseTx, Int32ProtocolRx>(new EmptyProtocolTx(CommandCode.ReadCmdPulse, axis));
            // A failed read reports 0, the same as a real zero count, so only the return value
            // tells the two apart.
            result = rx?.Value ?? 0;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取反馈脉冲
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出反馈脉冲</param>
        public bool ReadFeedbackPulse(byte axis, out int result)
        {
            var rx = Request<ProtocolBaseTx, Int32ProtocolRx>(new EmptyProtocolTx(CommandCode.ReadFeedbackPulse, axis));
            result = rx?.Value ?? 0;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取线动态阈值报警
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出线动态阈值报警</param>
        public bool ReadDriverLVT(byte axis, out DriverLVT result)
        {
            var rx = Request<ProtocolBaseTx, ReadDriverLVTRx>(new EmptyProtocolTx(CommandCode.ReadDriverLVT, axis));
            result = rx?.Value ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取速度，单位反馈脉冲/秒
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出速度，单位反馈脉冲/秒</param>
        public bool ReadSpeed(byte axis, out short result)
        {
            var rx = Request<ProtocolBaseTx, Int16ProtocolRx>(new EmptyProtocolTx(CommandCode.ReadSpeed, axis));
            result = rx?.Value ?? 0;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取力矩
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出力矩值</param>
        public bool ReadTorque(byte axis, out short result)
        {
            var rx = Request<ProtocolBaseTx, Int16ProtocolRx>(new EmptyProtocolTx(CommandCode.ReadTorque, axis));
            result = rx?.Value ?? 0;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取误差
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">误差</param>
        public bool ReadDeviation(byte axis, out DriverDeviation result)
        {
            var rx = Request<ProtocolBaseTx, ReadDriverDeviationRx>(new EmptyProtocolTx(CommandCode.ReadDeviation, axis));
            result = rx?.Value ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取输入端口状态
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出端口状态</param>
        public bool ReadInPort(byte axis, out PortInfo result)
        {
            var rx = Request<ProtocolBaseTx, PortInfoRx>(new EmptyProtocolTx(CommandCode.ReadInPort, axis));
            // On failure an empty PortInfo is returned instead of null.
            result = rx?.Value ?? new PortInfo();
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取输出端口状态
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出端口状态</param>
        public bool ReadOutPort(byte axis, out PortInfo result)
        {
            var rx = Request<ProtocolBaseTx, PortInfoRx>(new EmptyProtocolTx(CommandCode.ReadOutPort, axis));
            result = rx?.Value ?? new PortInfo();
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 强制输出n口的输出
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="forceOutPut">强制输出使能</param>
        /// <param name="portValue">端口值</param>
        public bool ForcePinOutput(byte axis, bool forceOutPut, short portValue)
        {
            // The payload is the enable flag followed by the 16-bit port value.
            var tx = new ObjectProtocolTx(CommandCode.ForcePinOutput, axis)
                .EnqueueBool(forceOutPut)
                .EnqueueShort(portValue);
            var rx = Request<ProtocolBaseTx, EmptyProtocolRx>(tx);
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取外部输入/输出接口状态
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出输入/输出接口信息</param>
        public bool ReadStatusInputOutput(byte axis, out StatusInputOutput result)
        {
            var rx = Request<ReadStatusInputOutputTx, ReadStatusInputOutputRx>(new ReadStatusInputOutputTx(axis));
            result = rx?.StatusInputOutput ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取模拟量输入电压
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出模拟量输入电压</param>
        public bool ReadAnalogInputVoltage(byte axis, out AnalogInputVoltage result)
        {
            var rx = Request<ProtocolBaseTx, ReadAnalogInputVoltageRx>(new EmptyProtocolTx(CommandCode.ReadAnalogInputVoltage, axis));
            result = rx?.Value ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取外部光栅位置和差值
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出感应器位置信息</param>
        public bool ReadExternalGrating(byte axis, out ExternalGrating result)
        {
            var rx = Request<ProtocolBaseTx, ReadExternalGratingRx>(new EmptyProtocolTx(CommandCode.ReadExternalGrating, axis));
            result = rx?.Value ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取绝对位置编码器
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出绝对位置编码器信息</param>
        public bool ReadAbsoluteEncoder(byte axis, out AbsoluteEncoder result)
        {
            var rx = Request<ProtocolBaseTx, ReadEncoderRx>(new EmptyProtocolTx(CommandCode.ReadAbsoluteEncoder, axis));
            result = rx?.Value ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取内部数据
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出内部数据</param>
        public bool ReadInnerDataDS(byte axis, out InnerDataDS result)
        {
            var rx = Request<ProtocolBaseTx, ReadInnerDataDsRx>(new EmptyProtocolTx(CommandCode.ReadInnerDataDS, axis));
            result = rx?.Value ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 轨迹运行参数配置
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="number">参数编号</param>
        /// <param name="value">参数值</param>
        public bool SetTrialRunParam(byte axis, byte number, int value)
        {
            var tx = new SetTrialRunParamTx(axis) { Number = number, Value = value, };
            var rx = Request<SetTrialRunParamTx, EmptyProtocolRx>(tx);
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取轨迹运行状态
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出轨迹运行状态信息</param>
        public bool ReadTrialRunState(byte axis, out TrialRunState result)
        {
            var rx = Request<ReadTrialRunStateTx, ReadTrialRunStateRx>(new ReadTrialRunStateTx(axis));
            // On failure a new empty TrialRunState is returned instead of null.
            result = rx?.State ?? new TrialRunState();
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 设置试运行状态
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="command">指令，1：运行；2：停止</param>
        public bool TrialRunOperate(byte axis, byte command)
        {
            var tx = new SetTrialRunOperateTx(axis, command);
            var rx = Request<SetTrialRunOperateTx, EmptyProtocolRx>(tx);
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 设置轨迹运行窗口状态
        /// </summary>
        /// <param name="open">是否已打开</param>
        public bool SetTrialRunFormState(bool open)
        {
            var tx = new SetTrialRunWindowStateTx(open);
            var rx = Request<SetTrialRunWindowStateTx, EmptyProtocolRx>(tx);
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取增益调整参数
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="assortment">参数类型</param>
        /// <param name="no">参数编号</param>
        /// <param name="result">输出读取到的参数</param>
        public bool ReadGainEstimateParameter(byte axis, byte assortment, byte no, out int result)
        {
            var rx = Request<ReadGainParamsTx, Int32ProtocolRx>(new ReadGainParamsTx(axis, assortment, no));
            // int.MinValue marks a failed read here; the RAM and EEPROM reads use int.MaxValue
            // instead.
            result = rx?.Value ?? int.MinValue;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取振动频率
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出振动频率</param>
        public bool ReadGainVibFrequency(byte axis, out int result)
        {
            var rx = Request<EmptyProtocolTx, Int32ProtocolRx>(new EmptyProtocolTx(CommandCode.GainReadRVF, axis));
            result = rx?.Value ?? int.MinValue;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// （快速）傅立叶分析
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="offset">起始点</param>
        /// <param name="result">分析数据</param>
        public bool ReadFFTData(byte axis, byte dataType, short offset, out int[] result)
        {
            result = null;
            // Requests up to 25 points starting at offset. Only a read from offset 0 is repeated,
            // every 50 ms for up to 500 ms, while no acceptable block arrives. Any other offset
            // gets one attempt.
            short count = 25;
            var timeout = DateTime.Now.AddMilliseconds(500);
            do
            {
                var tx = new ReadGainFftDataTx(axis, dataType, offset, count);
                var rx = Request<ReadGainFftDataTx, ReadGainFftDataRx>(tx);
                // A missing reply or a non-zero error ends the method at once, even while offset 0
                // is being retried.
                if (rx == null || (sbyte)rx.ErrorCode != 0)
                {
                    return false;
                }
                // A block is accepted only when Status is 1, Start equals offset, and End - Start
                // is between 1 and 25. Start 0 and End 25 give a 25-point result.
                if (rx.Value.Status == 1 && rx.Value.Start == offset && rx.Value.End > rx.Value.Start && rx.Value.End - rx.Value.Start <= count)
                {
                    result = new int[rx.Value.End - rx.Value.Start];
                    Array.ConstrainedCopy(rx.Value.Data, 0, result, 0, result.Length);
                    return true;
                }
                Thread.Sleep(50);
            } while (offset == 0 && DateTime.Now < timeout);
            return false;
        }

        /// <summary>
        /// 摩擦力补偿操作
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="operate">操作类型</param>
        public bool RubCompensateOperate(byte axis, byte operate)
        {
            var tx = new ByteProtocolTx(CommandCode.GainRubOperate, axis) { Value = operate };
            var rx = Request<ByteProtocolTx, EmptyProtocolRx>(tx);
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 摩擦力补偿操作WaveData
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="operate">操作类型</param>
        public bool RubCompensateWaveData(byte axis, byte operate)
        {
            var tx = new ByteProtocolTx(CommandCode.GainRubData, axis) { Value = operate };
            var rx = Request<ByteProtocolTx, EmptyProtocolRx>(tx);
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取摩擦力补偿参数
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出返回摩擦力补偿参数</param>
        public bool RubCompensateParam(byte axis, out GainRubCompensateInfo result)
        {
            var rx = Request<EmptyProtocolTx, ReadGainRubCompensateParamRx>(new EmptyProtocolTx(CommandCode.GainRubParam, axis));
            result = rx?.Info ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取刚性数据
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="index">起始下标</param>
        /// <param name="length">长度</param>
        /// <param name="data">65536byte的结果集中[起始下标]到[终止下标]的所有值</param>
        public bool ReadMechanicalAnalysisData(byte axis, ushort index, ushort length, out byte[] data)
        {
            var rx = Request<ReadMechanicalAnalysisDataTx, ReadMechanicalAnalysisDataRx>(new ReadMechanicalAnalysisDataTx(axis, index, length));
            data = rx?.Data ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 写入刚性数据
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="index">起始下标</param>
        /// <param name="length">长限</param>
        /// <param name="data">65536byte的结果集中[起始下标]到[终止下标]的所有值</param>
        public bool WriteMechanicalAnalysisData(byte axis, ushort index, ushort length, byte[] data)
        {
            var rx = Request<WriteMechanicalAnalysisDataTx, WriteMechanicalAnalysisDataRx>(new WriteMechanicalAnalysisDataTx(axis, index, length, data));
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 机械分析
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="run">1：开始数据获取；0：停止数据获取</param>
        /// <param name="direction">方向，1：X+方向；2：Y+方向</param>
        public bool MechanicalAnalysis(byte axis, bool run, bool direction)
        {
            // The first request sends the run flag, 1 to start and 0 to stop; direction true maps
            // to 1 and false to 2. Polling then sends action 2 every 50 ms for up to 3 s until
            // Flag is 1. An error or a missing reply stops polling and fails.
            var rx = Request<MechanicalAnalysisTx, MechanicalAnalysisRx>(new MechanicalAnalysisTx(axis, (byte)(run ? 1 : 0), (byte)(direction ? 1 : 2)));
            DateTime deadline = DateTime.Now.AddSeconds(3); // 超时为3s
            while (DateTime.Now < deadline && rx != null && (sbyte)rx.ErrorCode == 0 && rx.Flag != 1)
            {
                rx = Request<MechanicalAnalysisTx, MechanicalAnalysisRx>(new MechanicalAnalysisTx(axis, 2, (byte)(direction ? 1 : 2)));
                Thread.Sleep(50);// 查询间隔50ms
            }
            return rx != null && (sbyte)rx.ErrorCode == 0 && rx.Flag == 1;
        }

        /// <summary>
        /// 机械分析的相关设置
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="mode">有助于快速评估机械刚性的模式</param>
        /// <param name="amplitude">指令振幅</param>
        /// <param name="count">测定次数</param>
        /// <param name="circle">周期步数</param>
        /// <param name="pickTime">采样时间</param>
        /// <returns></returns>
        public bool MechanicalAnalysisSetting(byte axis, byte mode, ushort amplitude, byte count, ushort circle, byte pickTime)
        {
            var rx = Request<MechanicalAnalysisSettingTx, MechanicalAnalysisSettingRx>(new MechanicalAnalysisSettingTx(axis, mode, amplitude, count, circle, pickTime));
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// OS编码清零
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <returns>归零编码是否成功</returns>
        public bool ResetEncoder(byte axis)
        {
            // Two steps: step 1, a 50 ms pause, then step 2. Each reply must carry error 0 and
            // Value 1, and a failure at step 1 skips step 2.
            var rx = Request<ResetEncoderTx, ByteProtocolRx>(new ResetEncoderTx(axis, 1));
            if (rx != null && (sbyte)rx.ErrorCode == 0 && rx.Value == 1)
            {
                Thread.Sleep(50);// 间隔50ms
                rx = Request<ResetEncoderTx, ByteProtocolRx>(new ResetEncoderTx(axis, 2));
                if (rx != null && (sbyte)rx.ErrorCode == 0 && rx.Value == 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 外部编码器归位
        /// 外部编码器软件归位通知驱动器，驱动器接收通知后处理
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="code">状态码</param>
        public bool ZeroingEncoder(byte axis, out int code)
        {
            try
            {
                // Locks the channel to ZeroingEncoderTx, so requests with other Tx types made
                // through this instance during the wait return null at once. The first poll sends
                // flag 1 and later polls send flag 2, every 500 ms for up to 30 s.
                LockedType = typeof(ZeroingEncoderTx);
                byte flag = 0x01;
                DateTime timeout = DateTime.Now.AddSeconds(30);
                do
                {
                    var rx8 = Request<ZeroingEncoderTx, ByteProtocolRx>(new ZeroingEncoderTx(axis, flag));
                    // Code 1 succeeds and 2 fails. A missing reply gives -2, and polling goes on
                    // until the deadline.
                    code = rx8?.Value ?? -2;
                    if (code == 1)
                    {
                        return true;
                    }
                    if (code == 2)
                    {
                        return false;
                    }
                    flag = 0x02;
                    Thread.Sleep(500);
                }
                while (DateTime.Now < timeout);
                return false;
            }
            finally
            {
                // The lock is cleared on every exit, including when the deadline passes.
                LockedType = null;
            }
        }

        /// <summary>
        /// 自动整定功能
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="operate">操作命令</param>
        /// <param name="result">返回码</param>
        public bool MotorAutoSetting(byte axis, byte operate, out MotorAutoSettingResult result)
        {
            var rx = Request<MotorAutoSettingTx, MotorAutoSettingRx>(new MotorAutoSettingTx(axis, operate));
            result = rx?.Value ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 电极位置检出
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="operate">操作命令</param>
        /// <param name="result">返回码</param>
        public bool MotorPolarPos(byte axis, byte operate, out MotorPolarPosResult result)
        {
            var rx = Request<MotorPolarPosTx, MotorPolarPosRx>(new MotorPolarPosTx(axis, operate));
            result = rx?.Value ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 取得电机参数
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="operate">操作命令</param>
        /// <param name="result">返回码</param>
        public bool MotorParamStudy(byte axis, byte operate, out MotorStudyResult result)
        {
            var rx = Request<MotorParamStudyTx, MotorParamStudyRx>(new MotorParamStudyTx(axis) { Cmd = operate });
            result = rx?.Value ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// z相偏移补偿和模拟量校正共用命令字
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="operate">操作命令</param>
        /// <param name="result">返回码</param>
        public bool InstSincalib(byte axis, byte operate, out InstSincalibResult result)
        {
            var rx = Request<InstSincalibTx, InstSincalibRx>(new InstSincalibTx(axis, operate));
            result = rx?.Value ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 模拟量校正命令
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="operate">操作命令</param>
        /// <param name="result">返回码</param>
        public bool AnalogAdjustOperate(byte axis, byte operate, out int result)
        {
            var rx = Request<ByteProtocolTx, ByteProtocolRx>(new ByteProtocolTx(CommandCode.AnaInZOffsetAdj, axis) { Value = operate });
            // result is -2 without a reply and the sign-extended error byte otherwise. Success
            // also needs Value 1, so an error-free reply with another value returns false while
            // result is 0.
            result = rx == null ? -2 : (sbyte)rx.ErrorCode;
            return rx != null && (sbyte)rx.ErrorCode == 0 && (int?)rx?.Value == 1;
        }

        /// <summary>
        /// 读取RAM中的参数
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="assortment">大类</param>
        /// <param name="no">小类</param>
        /// <param name="result">输出读取到的值</param>
        public bool ReadParamterRAMValue(byte axis, byte assortment, byte no, out int result)
        {
            var rx = Request<ReadParametersRAMValueTx, ReadParametersRAMValueRx>(new ReadParametersRAMValueTx(axis, assortment, no));
            // int.MaxValue marks a failed read.
            result = rx?.Value ?? int.MaxValue;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取SM200参数值
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="infos">要读取的参数信息集合，读取结果会被赋值到infos的每个ParameterInfo的RAMValue属性和Status属性</param>
        public bool ReadParametersRAMValue( byte axis, ParameterInfo[] infos)
        {
            // Reads one parameter per request, with Index and SubIndex truncated to bytes. Device
            // error codes do not stop the loop; they go into each info's Status. A missing reply
            // returns false at once, leaving earlier entries updated and later ones untouched. A
            // null array returns true.
            for (int i = 0; infos!=null && i < infos.Length; i++)
            {
                ParameterInfo info = infos[i];
                var rx = Request<ReadParametersRAMValueTx, ReadParametersRAMValueRx>(new ReadParametersRAMValueTx(axis, (byte)info.Index, (byte)info.SubIndex));
                if (rx != null)
                {
                    info.RAMValue = rx.Value;
                    info.Status = (sbyte)rx.ErrorCode;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 写入RAM中的参数
        ///     电源为OFF后，保存在该参数区域内的内容将全部丢失。如果想保存其内容，请执行在EEPROM写入操作：0xA011
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="index">大类</param>
        /// <param name="subIndex">小类</param>
        /// <param name="value">要写入的值</param>
        /// <param name="errorCode">错误码</param>
        public bool WriteParameterValue(byte axis, byte index, byte subIndex, int value, out int errorCode)
        {
            var rx = Request<WriteParameterValueTx, EmptyProtocolRx>(new WriteParameterValueTx(axis, index, subIndex, value));
            // -2 means no reply; other values are the sign-extended device error byte.
            errorCode = rx == null ? -2 : (sbyte)rx.ErrorCode;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 把RAM中的参数一次性写入EEPROM
        /// </summary>
        /// <param name="axis">轴索引号</param> 
        public bool FlushParametersValueToEEP(byte axis)
        {
            return ChannelHelper.TimeConsumingParameterOperate(this, CommandCode.WriteParametersValue2EEP, axis, 3000, out _);
        }

        /// <summary>
        /// 从地址空间读取变量
        /// </summary>
        /// <param name="type">类型，0：自定义映射地址空间；1：控制</param>
        /// <param name="address">类型，type=0时为自定义映射地址，否则为实际地址</param>
        /// <param name="result">读取到的值</param>
        public bool ReadParameterValueFromAddress(byte type, uint address, out int result)
        {
            var rx = Request<ParamReadAddrTx, ParamReadAddrRx>(new ParamReadAddrTx(type, address));
            result = rx?.Value ?? 0;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 直接控制驱动器，并不转换成发送命令
        /// </summary>
        /// <param name="type">类型，0：自定义映射地址空间；1：控制</param>
        /// <param name="address">类型，type=0时为自定义映射地址，否则为实际地址</param>
        /// <param name="value">要写入的值</param>
        public bool WriteParameterValueToAddress(byte type, uint address, int value)
        {
            var rx = Request<ParamWriteAddrTx, EmptyProtocolRx>(new ParamWriteAddrTx(type, address, value));
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取EEPROM中的参数值，DEFAULT = 0xF4
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="assortment">大类</param>
        /// <param name="no">小类</param>
        /// <param name="result">输出读取到的值</param>
        public bool ReadParameterEEPValue(byte axis, byte assortment, byte no, out int result)
        {
            var rx = Request<ReadParameterEEPValueTx, ReadParameterEEPValueRx>(new ReadParameterEEPValueTx(axis, assortment, no));
            // int.MaxValue marks a failed read. ReadRegisterInfo relies on the return value rather
            // than on this value.
            result = rx?.Value ?? int.MaxValue;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取指定参数属性
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="assortment">大类</param>
        /// <param name="no">小类</param>
        /// <param name="result">输出的参数属性</param> 
        public bool ReadParameterProperty(byte axis, byte assortment, byte no, out ParameterProperty result)
        {
            var rx = Request<ReadParameterPropertyTx, ReadParameterPropertyRx>(new ReadParameterPropertyTx(axis, assortment, no));
            // On failure an empty ParameterProperty is returned instead of null.
            result = rx?.Value ?? new ParameterProperty();
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取参数属性
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="infos">要读取的参数属性集合</param>
        public bool ReadParametersProperty(byte axis, IEnumerable<ParameterInfo> infos)
        {
            Action<ParameterInfo, ParameterProperty> setter = (info, value) =>
            {
                info.MaxValue = value.Max;
                info.MinValue = value.Min;
                info.RAMValue = value.Value;
                info.Attribute = value.Attribute;
            };
            // The property's current value is stored as RAMValue. ToArray makes a null sequence
            // throw ArgumentNullException.
            return ChannelHelper.ReadElementsValue<byte, byte, ParameterProperty>(this, axis, infos.ToArray(), setter, CommandCode.ReadParametersProperty, 8);
        }

        /// <summary>
        /// 写入SM200参数值
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="infos">要写入的参数信息集合，写入结果会被赋值到infos的每个ParameterInfo的Status属性</param>
        public bool WriteParametersValue( byte axis, IEnumerable<ParameterInfo> infos)
        {
            return ChannelHelper.WriteElementsValue<byte, byte>(this, axis, infos.ToArray(), CommandCode.WriteParametersValue, 8);
        }

        /// <summary>
        /// 回复EEPROM中的默认参数值
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出操作结果</param>
        public bool ResetParametersValue(byte axis, out int result)
        {
            return ChannelHelper.TimeConsumingParameterOperate(this, CommandCode.ResetParametersDefaultValue, axis, 3000, out result);
        }

        /// <summary>
        /// 回复EEPROM中的默认参数值
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出操作结果</param>
        public bool _ResetParametersValue(byte axis, out int result)
        {
            // Calls the helper overload that takes no 3000 argument, unlike ResetParametersValue.
            return ChannelHelper.TimeConsumingParameterOperate(this, CommandCode.ResetParametersDefaultValue, axis, out result);
        }

        /// <summary>
        /// 读取EEPROM中的参数值
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="infos">要读取的参数信息集合，读取结果会被赋值到infos的每个ParameterInfo的EEPValue属性</param>
        public bool ReadParametersEEPValue(byte axis, ParameterInfo[] infos)
        {
            Action<ParameterInfo, ParameterValue> setter = (info, value) =>
            {
                info.EEPValue = value.Value;
            };
            // Fills only EEPValue; the other fields of each info keep their values.
            return ChannelHelper.ReadElementsValue<byte, byte, ParameterValue>(this, axis, infos.ToArray(), setter, CommandCode.ReadParametersEEPValue, 16);
        }

        /// <summary>
        /// 读取EEPROM中的缺省值
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="infos">要读取的参数信息集合，读取结果会被赋值到infos的每个ParameterInfo的DEFValue属性</param>
        public bool ReadParametersDEFValue(byte axis, IEnumerable<ParameterInfo> infos)
        {
            Action<ParameterInfo, ParameterValue> setter = (info, value) =>
            {
                info.DEFValue = value.Value;
            };
            return ChannelHelper.ReadElementsValue<byte, byte, ParameterValue>(this, axis, infos.ToArray(), setter, CommandCode.ReadParametersDEFValue, 16);
        }

        /// <summary>
        /// 波形跟踪
        /// </summary>
        /// <param name="action">动作，0：停止；1：开始</param>
        /// <param name="period">采样周期，最小取值0.25ms</param>
        /// <param name="addresses">状态变量</param>
        public bool WaveOperate(byte action, byte period, WaveAddress[] addresses = null)
        {
            WaveOperateTx tx = new WaveOperateTx
            {
                Action = action,
                Period = period,
            };
            // At most four addresses are copied, and further entries are ignored.
            for (int i = 0; addresses != null && i < Math.Min(0x04, addresses.Length); i++)
            {
                tx.Addresses[i] = addresses[i];
            }
            var rx = Request<WaveOperateTx, EmptyProtocolRx>(tx);
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取波形数据
        /// </summary>
        /// <param name="result">波形数据</param>
        public bool ReadWaveData(out WaveData result)
        {
            var rx = Request<ReadWaveDataTx, ReadWaveDataRx>(new ReadWaveDataTx());
            result = rx?.Data ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 写入波形触发条件
        /// </summary>
        /// <param name="triggerCondition">数据域数据</param>
        public bool WriteWaveTrigger(WaveTrigger triggerCondition)
        {
            var tx = new WriteWaveTriggerTx
            {
                TriggerCondition = triggerCondition,
            };
            var rx = Request<WriteWaveTriggerTx, EmptyProtocolRx>(tx);
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取驱动器报警
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出报警码</param>
        public bool ReadAlarms(byte axis, out int[] result)
        {
            var rx = Request<ReadAlarmTx, ReadAlarmRx>(new ReadAlarmTx(axis));
            // Only the code of each alarm entry is kept.
            result = rx?.Alarm?.Select(p => p.Code)?.ToArray() ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// /读取驱动器报警记录
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出报警记录</param>
        public bool ReadHistoryAlarms(byte axis, out int[] result)
        {
            var rx = Request<ReadAlarmHistoryTx, ReadAlarmHistoryRx>(new ReadAlarmHistoryTx(axis));
            result = rx?.History?.Select(p => p.Code)?.ToArray() ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 清除报警历史记录
        /// </summary>
        /// <param name="axis">轴索引号</param>
        public bool ClearHistoryAlarms(byte axis)
        {
            var rx = Request<EmptyProtocolTx, EmptyProtocolRx>(new EmptyProtocolTx(CommandCode.AlmClearHistory, axis));
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 清除报警
        /// </summary>
        /// <param name="axis">轴索引号</param>
        public bool ClearAlarms(byte axis)
        {
            var rx = Request<EmptyProtocolTx, EmptyProtocolRx>(new EmptyProtocolTx(CommandCode.AlmClear, axis));
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 读取EEPROM中的参数值
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="assortment">大类</param>
        /// <param name="no">小类</param>
        /// <param name="result">输出读取到的值</param>
        /// <param name="errorCode">输出返回码</param>
        public bool ReadObjectValue(byte axis, short assortment, byte no, out byte[] result, out ErrorCode errorCode)
        {
            // assortment is a 16-bit object index here, unlike the byte class used by the
            // parameter commands.
            var rx = Request<ReadObjectValueTx, ReadObjectValueRx>(new ReadObjectValueTx(axis) { Info = new ObjectIndex { Index = assortment, SubIndex = no } });
            result = rx?.Value ?? null;
            // No reply is reported as EC_NOT_EXCEPTION_PACKAGE.
            errorCode = rx?.ErrorCode ?? ErrorCode.EC_NOT_EXCEPTION_PACKAGE;
            return errorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 写参数
        /// 对象字典修改接口
        /// 第一次发送后有5ms的延迟
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="assortment">大类</param>
        /// <param name="no">小类</param>
        /// <param name="val">要写入的值</param>
        /// <param name="errorCode"></param>
        public bool WriteObjectValue(byte axis, short assortment, byte no, int val, out int errorCode)
        {
            var rx = Request<WriteObjectValueTx, EmptyProtocolRx>(new WriteObjectValueTx(axis, assortment, no, val));
            // -2 means no reply; other values are the sign-extended device error byte.
            errorCode = rx == null ? -2 : (sbyte)rx.ErrorCode;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 写入多个参数值
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="infos">写入多个参数值</param>
        public bool WriteObjectsValue(byte axis, IEnumerable<ParameterInfo> infos)
        {
            return ChannelHelper.WriteElementsValue<short, byte>(this, axis, infos.ToArray(), CommandCode.WriteObjectValue, 1);
        }

        /// <summary>
        /// 把RAM中的参数一次性写入EEPROM
        /// </summary>
        /// <param name="axis">轴索引号</param> 
        public bool FlushObjectsValueToEEP(byte axis)
        {
            return ChannelHelper.TimeConsumingParameterOperate(this, CommandCode.WriteObjectsValue2EEP, axis, 3000, out _);
        }

        /// <summary>
        /// 恢复缺省参数
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="result">输出操作结果</param>
        public bool ResetObjectsValue(byte axis, out int result)
        {
            return ChannelHelper.TimeConsumingParameterOperate(this, CommandCode.ResetObjectsValue2EEP, axis, 3000, out result);
        }

        /// <summary>
        /// 读取对象属性集合
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="infos">参数集合</param>
        public bool ReadObjectsProperty(byte axis, ParameterInfo[] infos)
        {
            Action<ParameterInfo, ObjectProperty> setter = (info, value) =>
            {
                info.MaxValue = value.MaxValue;
                info.MinValue = value.MinValue;
                info.DEFValue = value.DEFValue;
                // Attribute is narrowed to ushort.
                info.Attribute = (ushort)value.Attribute;
            };
            return ChannelHelper.ReadElementsValue<short, byte, ObjectProperty>(this, axis, infos.ToArray(), setter, CommandCode.ReadObjectsProperty, 8);
        }

        /// <summary>
        /// 读取对象集合
        /// </summary>
        /// <param name="axis">轴索引号</param>
        /// <param name="infos">参数集合</param>
        public bool ReadObjectsValue(byte axis, ParameterInfo[] infos)
        {
            Action<ParameterInfo, ObjectValue> setter = (info, value) =>
            {
                // The object value is stored as EEPValue, the same field the EEPROM parameter read
                // fills.
                info.EEPValue = value.Value;
            };
            return ChannelHelper.ReadElementsValue<short, byte, ObjectValue>(this, axis, infos.ToArray(), setter, CommandCode.ReadObjectsValue, 16);
        }

        /// <summary>
        /// 读取打印的报警历史
        /// </summary>
        /// <param name="result">打印对象</param>
        public bool ReadPrintMessage(out string result)
        {
            var rx = Request<PrintTx, PrintRx>(new PrintTx());
            result = rx?.PrintInfo?.Message ?? null;
            return rx?.ErrorCode == ErrorCode.EC_OK;
        }

        /// <summary>
        /// 获取指定通讯通道的设备信息
        /// </summary>
        /// <param name="deviceInfo">设备信息，如果值为null则实例化DeviceInfo</param>
        public DeviceInfo GetDeviceInfo(DeviceInfo deviceInfo = null)
        {
            // Returns null only when there is no transmitter or it cannot be opened. Every other
            // outcome returns a DeviceInfo whose Unknown flags show how far probing got.
            if (Transmitter == null || (!Transmitter.IsOpen && !Transmitter.Open()))
            {
                return null;
            }
            deviceInfo = deviceInfo ?? new DeviceInfo();
            // Both flags start true and are cleared as steps succeed. A failed version read leaves
            // UnknownBaudRate true, which is how ResetSoftware rejects a baud rate.
            deviceInfo.UnknownModel = true;
            deviceInfo.UnknownBaudRate = true;
            deviceInfo.Transmitter = Transmitter;
            if (!ReadSoftwareVersion(out DriverVersion softwareVersion, out BootVersion bootVersion))
            {
                return deviceInfo;
            }
            deviceInfo.UnknownBaudRate = false;
            // A test fixture is marked when there is no boot version and the software version is
            // missing or has FPGA "0.00". The all-0xFF DSP reply falls here, while a boot-only
            // reply does not.
            if ((softwareVersion == null || softwareVersion.FPGA == "0.00") && bootVersion == null)
            {
                deviceInfo.IsFixture = true;
                deviceInfo.OriginalModel = "整机测试控制板";
                deviceInfo.DSPVersion = softwareVersion?.DSP;
                deviceInfo.FPGAVersion = softwareVersion?.FPGA;
                deviceInfo.IsBoot = false;
                return deviceInfo;
            }
            // A failed model read returns with UnknownModel still true and IsBoot left unset.
            if (ReadDriverModel(out DriverModel driverModel))
            {
                deviceInfo.UnknownModel = false;
                // NUL padding is trimmed from both ends of the fixed-width model text.
                deviceInfo.OriginalModel = driverModel.Model.Trim('\0');
                deviceInfo.SeriesNo = driverModel.SeriesNo;
                deviceInfo.DSPVersion = softwareVersion?.DSP;
                deviceInfo.FPGAVersion = softwareVersion?.FPGA;
                deviceInfo.BootVersion = bootVersion?.Version;

                // The model string selects the register layout; a failure leaves RegisterCount as
                // it was.
                if (ReadRegisterInfo(deviceInfo.OriginalModel, out RegisterInfo registerInfo))
                {
                    deviceInfo.RegisterCount = registerInfo.Count;
                }
                // A failed servo status read on axis 0 is taken as boot mode.
                deviceInfo.IsBoot = !ReadServoStatus(0, out ServoStatus status) || status.IsBoot;
            }
            return deviceInfo;
        }

        /// <summary>
        /// 获取指定通讯实例的报文耗时信息，单位为毫秒
        /// </summary>
        /// <param name="transmitter">通讯实例</param>
        public static List<(double elapsed, bool timeout)> GetElapseds(ITransmitter transmitter)
        {
            // Returns the live shared list, not a copy. Request and the constructor change it only
            // while holding its lock, so readers need the same lock for a consistent view.
            return GetElapseds(transmitter.DeviceType, transmitter.DeviceID);
        }

        /// <summary>
        /// 获取指定通讯类型和标识的报文耗时信息，单位为毫秒
        /// </summary>
        /// <param name="deviceType">通讯类型</param>
        /// <param name="deviceID">通讯标识</param>
        public static List<(double elapsed, bool timeout)> GetElapseds(DeviceType deviceType, string deviceID)
        {
            var key = (deviceType, deviceID);
            // The dictionary is locked here, so concurrent first access for new keys yields one
            // list per device.
            lock (elapseds)
            {
                if (!elapseds.ContainsKey(key))
                {
                    elapseds[key] = new List<(double elapsed, bool timeout)>();
                }
                // The same list instance is returned for a key on every call, which is what lets
                // it serve as the per-device lock.
                return elapseds[key];
            }
        }

    }
}
