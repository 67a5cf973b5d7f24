/*
 * Drives a CANable2-style SLCAN adapter over a serial port as an ICANFDAnalyzer. Open enumerates
 * COM ports in name order, probes each with a 'V' version query and picks the Index-th port that
 * answers. It then rejects replies not classified as CANable-like and sends the close,
 * nominal-rate, data-rate and open commands. Transmit writes a 64-byte extended CAN-FD text frame.
 * ReceiveFrames is polled to read bytes into a buffer, split CR-terminated lines, parse them with
 * SlcanWireProtocol and pass each frame to the traffic recorder and FrameCollected. A single lock,
 * portLock, serialises port access among these calls.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.Common.Device
{
    /// <summary>
    /// SLCAN 串口分析仪（仅接受 CANable2 类版本回复）。
    /// 打开时按序号定位可鉴别的串口，设置标称波特率与 CAN-FD 数据域波特率后发送 O 打开通道。
    /// 遥测发送时物理数据域固定为 64 字节（CAN-FD DLC=15）。
    /// </summary>
    public sealed class SlcanCanFdAnalyzer : ICANFDAnalyzer
    {
        public byte Index { get; set; }
        /// <summary>
        /// Base for the receive poll in milliseconds; ReceiveFrames passes a tenth of it, at least
        /// 1, to the read, so 500 gives 50.
        /// </summary>
        public int Timeout { get; set; } = 500;

        /// <summary>
        /// 为 true 时不弹出错误对话框。
        /// </summary>
        public bool SuppressTransmitErrorDialog { get; set; }

        /// <summary>
        /// The one serial session this instance uses for channel setup, transmit and receive; every
        /// use of it after construction goes through portLock.
        /// </summary>
        private readonly SerialPortSession session = new SerialPortSession();

        /// <summary>
        /// Serial rates tried when probing or opening a port; Open tries the rate that identified
        /// the port first, then the rest.
        /// </summary>
        private static readonly int[] SerialBaudCandidates = { 9600 };

        /// <summary>
        /// Starts as the not-connected caption; Open replaces it with the caption for the version
        /// reply it received.
        /// </summary>
        private string _analyzerKindCaption =
            DescribeSlcanAdapterKind(null);

        public bool IsOpen { get; private set; }
        public string SerialNumber { get; private set; }

        public uint NomBaud { get; private set; }
        public uint DatBaud { get; private set; }

        /// <summary>
        /// 当前适配器类型描述；未连接时为未连接提示。
        /// </summary>
        public string AnalyzerKindCaption => _analyzerKindCaption ?? DescribeSlcanAdapterKind(null);
        public bool SupportUpgrade => false;

        /// <summary>
        /// Raised from ReceiveFrames on the polling thread while portLock is still held, with the
        /// logical ID and a 64-byte zero-padded payload.
        /// </summary>
        public event Action<uint, byte[]> FrameCollected;
        public CanTrafficRecorder TrafficRecorder { get; set; }

        /// <summary>
        /// Accumulates received bytes across polls until a CR completes a line; a partial line
        /// stays here for the next ReceiveFrames call.
        /// </summary>
        private readonly List<byte> rxRaw = new List<byte>(8192);
        private readonly object portLock = new object();
        /// <summary>
        /// Label computed once in Open and passed with each frame offered to the recorder; it is
        /// emptied on Close and on a failed Open.
        /// </summary>
        private string _trafficLogSourceForRecorder = string.Empty;

        #region 鉴别 Canable2 / SLCAN

        /// <summary>
        /// 打开串口后发送 'V' 读取版本回复，判断是否为 SLCAN 家族设备。
        /// </summary>
        public static bool TryIdentifySlcanPort(string portName, out string versionLine)
        {
            return TryIdentifyPort(portName, out versionLine, out _);
        }

        /// <summary>
        /// <see cref="TryIdentifySlcanPort(string,out string)"/> 并带出成功命中的串口波特率。
        /// </summary>
        public static bool TryIdentifySlcanPort(string portName, out string versionLine, out int serialBaudBps) =>
            TryIdentifyPort(portName, out versionLine, out serialBaudBps);

        /// <summary>
        /// 按序号（按名称排序的 COM 口中第 <paramref name="instanceIndex"/> 个可鉴别的串口）探测设备，返回其串口名。
        /// </summary>
        public static bool TryProbeDevice(byte instanceIndex, uint arbitrationAndDataBaud, out string serialNumber)
        {
            // Ranks only ports that answer the version query, so a port that fails identification
            // does not use up an index: with COM3 unrecognised and COM4 and COM7 recognised, index
            // 1 returns COM7. Each probe opens and closes the port.
            serialNumber = null;
            int rank = 0;
            foreach (string name in SerialPort.GetPortNames().OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
            {
                string version;
                int baud;
                if (!TryIdentifyPort(name, out version, out baud))
                {
                    continue;
                }

                if (rank == instanceIndex)
                {
                    serialNumber = name;
                    return true;
                }
                rank++;
            }

            return false;
        }



        /// <summary>
        /// Result of classifying the reply to the 'V' query; Open accepts only CanableLike.
        /// </summary>
        private enum SlcanVersionStyle
        {
            Unknown,
            /// <summary>Lawicel 风格回应（以 V/v 开头）。</summary>
            LawicelClassic,
            /// <summary>
            /// 回应含 <c>github.com/</c> 与 <c>.git</c>，或含 <c>canable</c> 字样。
            /// </summary>
            CanableLike
        }

        /// <summary>是否已识别为 SLCAN 家族回应。</summary>
        private static bool LooksLikeSlcanVersionReply(string reply) =>
            ClassifySlcanVersionReply(reply) == SlcanVersionStyle.LawicelClassic ||
            ClassifySlcanVersionReply(reply) == SlcanVersionStyle.CanableLike;

        /// <summary>
        /// 根据版本回复返回适配器类型描述；null 表示未连接。
        /// </summary>
        public static string DescribeSlcanAdapterKind(string versionLine)
        {
            // A null line means not connected and an all-blank line means connected without a
            // version, so the two get different captions; any other text is classified and mapped
            // to a localized caption.
            if (versionLine == null)
            {
                return Ican.T("ICAN.Analyzer.Slcan.NotConnected");
            }
            string s = versionLine.Trim();
            if (s.Length == 0)
            {
                return Ican.T("ICAN.Analyzer.Slcan.ConnectedNoVersion");
            }
            switch (ClassifySlcanVersionReply(s))
            {
                case SlcanVersionStyle.LawicelClassic:
                    return Ican.T("ICAN.Analyzer.Slcan.Lawicel");
                case SlcanVersionStyle.CanableLike:
                    return Ican.T("ICAN.Analyzer.Slcan.Canable2");
                default:
                    return Ican.T("ICAN.Analyzer.Slcan.UnknownVersion");
            }
        }

        /// <summary>
        /// Classic Lawicel 回复以 <c>V</c>/<c>v</c> 开头；CANable2 类回复含 GitHub 链接或 <c>canable</c> 字样。
        /// </summary>
        private static SlcanVersionStyle ClassifySlcanVersionReply(string reply)
        {
            if (string.IsNullOrEmpty(reply))
            {
                return SlcanVersionStyle.Unknown;
            }

            // A leading V or v wins before the text checks, so a reply starting with 'v' that also
            // names canable is classed as Lawicel and is then rejected by Open.
            char first = reply[0];
            if (first == 'V' || first == 'v')
            {
                return SlcanVersionStyle.LawicelClassic;
            }

            // Lower-cased once so the substring checks match any letter case.
            string lower = reply.ToLowerInvariant();
            if (lower.IndexOf("github.com/", StringComparison.Ordinal) >= 0 &&
                lower.IndexOf(".git", StringComparison.Ordinal) >= 0)
            {
                return SlcanVersionStyle.CanableLike;
            }

            // A reply that mentions canable in any letter case counts as CANable-like even without
            // the repository markers.
            if (lower.IndexOf("canable", StringComparison.Ordinal) >= 0)
            {
                return SlcanVersionStyle.CanableLike;
            }

            return SlcanVersionStyle.Unknown;
        }

        /// <summary>
        /// 以候选波特率打开串口并发送 'V' 鉴别；不写通道设置指令。
        /// </summary>
        private static bool TryIdentifyPort(string portName, out string versionLine, out int baudUsedBps)
        {
            versionLine = null;
            baudUsedBps = 0;
            // A separate throwaway session, so probing never touches the instance's own session;
            // the finally block closes and disposes it on every path.
            var probe = new SerialPortSession();
            try
            {
                foreach (int baudCandidate in SerialBaudCandidates)
                {
                    try
                    {
                        // Closes whatever the previous candidate opened before reopening at the
                        // next rate.
                        probe.Close();
                        if (!probe.TryOpen(portName, baudCandidate))
                        {
                            continue;
                        }
                        // Stale bytes are discarded first, so the read that follows sees only the
                        // reply to this query.
                        probe.DiscardInBuffer();
                        probe.Write(Encoding.ASCII.GetBytes("V\r"), 0, 2);

                        var reply = new List<byte>(256);
                        probe.ReadInto(reply, 300);
                        if (reply.Count == 0)
                        {
                            continue;
                        }

                        // The reply is trimmed and cut at the first inner CR, so a reply made of
                        // several CR-separated lines keeps only its first line.
                        string replyTrimmed = Encoding.ASCII.GetString(reply.ToArray()).Trim();
                        int cr = replyTrimmed.IndexOf('\r');
                        if (cr >= 0)
                        {
                            replyTrimmed = replyTrimmed.Substring(0, cr);
                        }

                        if (LooksLikeSlcanVersionReply(replyTrimmed))
                        {
                            versionLine = replyTrimmed;
                            baudUsedBps = baudCandidate;
                            return true;
                        }
                    }
                    catch
                    {
                        // continue next baud
                    }
                }
            }
            finally
            {
                probe.Close();
                probe.Dispose();
            }
            return false;
        }

        /// <returns>按序号（0..COM 口列表）中第 <paramref name="instanceIndex"/> 个能通过版本鉴别的串口。</returns>
        private static bool TryResolvePort(byte instanceIndex, out string portName, out string versionHint, out int serialBaudBps)
        {
            // Uses the same ranking as TryProbeDevice but also returns the version line and the
            // serial rate that identified the port, which Open needs for the CANable check and for
            // reopening at that rate.
            portName = null;
            versionHint = null;
            serialBaudBps = 0;
            int rank = 0;
            foreach (string name in SerialPort.GetPortNames().OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
            {
                string version;
                int baud;
                if (!TryIdentifyPort(name, out version, out baud))
                {
                    continue;
                }

                if (rank == instanceIndex)
                {
                    portName = name;
                    versionHint = version;
                    serialBaudBps = baud;
                    return true;
                }

                rank++;
            }

            return false;
        }


        #endregion

        public bool Open(uint nomBaud, uint datBaud)
        {
            int resolvedBaud;
            // Any earlier connection is closed first, so every failed Open leaves the instance
            // closed.
            Close();

            if (!TryResolvePort(Index, out string portName, out string versionLine, out resolvedBaud))
            {
                return false;
            }

            // Ports that answered but are not CANable-like, such as one giving a Lawicel-style 'V'
            // reply, are rejected; the caption is still set from that reply, so it names the
            // adapter kind that was found.
            if (ClassifySlcanVersionReply(versionLine) != SlcanVersionStyle.CanableLike)
            {
                _analyzerKindCaption = DescribeSlcanAdapterKind(versionLine);
                if (!SuppressTransmitErrorDialog)
                {
                    MessageBox.Show(
                        Ican.T("ICAN.Analyzer.Slcan.RejectCanable2"),
                        "SLCAN",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                }
                return false;
            }

            string kindCaption = DescribeSlcanAdapterKind(versionLine);

            Exception lastOpenError = null;
            lock (portLock)
            {
                // Example: a port identified at 9600 is tried at 9600 first, then at every other
                // candidate; a resolved rate of 0 falls back to the candidate list as it stands.
                IEnumerable<int> baudCompileOrder =
                    resolvedBaud > 0
                        ? new[] { resolvedBaud }.Concat(SerialBaudCandidates.Where(b => b != resolvedBaud))
                        : SerialBaudCandidates;

                foreach (int baudToTry in baudCompileOrder)
                {
                    try
                    {
                        if (!session.TryOpen(portName, baudToTry))
                        {
                            continue;
                        }
                        session.DiscardInBuffer();
                        rxRaw.Clear();
                        // On a configuration failure the session is closed and the next rate is
                        // tried; the error is kept for the dialog shown if no rate succeeds.
                        if (!Canable2ChannelSetup.TryApplyBusConfiguration(session, nomBaud, datBaud))
                        {
                            session.Close();
                            lastOpenError = new InvalidOperationException(
                                Ican.T("ICAN.Analyzer.Slcan.ConfigBusFail"));
                            continue;
                        }
                        NomBaud = nomBaud;
                        DatBaud = datBaud;
                        // Port COM5 with a version line gives "COM5 " followed by that line;
                        // CanTrafficLogSourceFormatting keeps only the part before the first space
                        // when building the recorder label.
                        SerialNumber = portName + (string.IsNullOrEmpty(versionLine)
                            ? string.Empty
                            : " " + versionLine);
                        IsOpen = true;
                        _analyzerKindCaption = kindCaption;
                        // The label is built after SerialNumber is set, because the SLCAN branch
                        // of Format reads SerialNumber rather than IsOpen.
                        _trafficLogSourceForRecorder = CanTrafficLogSourceFormatting.Format(this);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        lastOpenError = ex;
                        session.Close();
                    }
                }
            }

            // Reached only when every rate failed to open or configure, so the captions and serial
            // are reset to the not-connected state.
            _analyzerKindCaption = DescribeSlcanAdapterKind(null);
            SerialNumber = null;
            _trafficLogSourceForRecorder = string.Empty;
            if (!SuppressTransmitErrorDialog)
            {
                // When an exception was recorded its message is shown; otherwise no rate could
                // open the port and the port name is reported.
                string detail = lastOpenError != null
                    ? Ican.F("ICAN.Analyzer.Slcan.OpenFailFmt", lastOpenError.Message)
                    : Ican.F("ICAN.Analyzer.Serial.OpenPortFailFmt", portName);
                MessageBox.Show(detail, "SLCAN", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return false;
        }

        public bool Close()
        {
            lock (portLock)
            {
                // IsOpen is cleared under the lock first, so Transmit and ReceiveFrames, which
                // check it again inside the lock, stop using the session. The close command is
                // written before the serial port closes and is skipped when the port is not open.
                IsOpen = false;
                _trafficLogSourceForRecorder = string.Empty;
                SlcanCanFdAnalyzer.Canable2ChannelSetup.TryWriteCloseChannel(session);
                session.Close();
                rxRaw.Clear();
                SerialNumber = null;
            }
            return true;
        }

        /// <summary>
        /// 遥测发送：CANable2 扩展 CAN-FD（BRS=0），物理数据域固定 64 字节（不足补 0x00），CAN ID 为 29 位逻辑 ID。
        /// </summary>
        public bool Transmit(uint canId, byte[] data)
        {
            if (!IsOpen)
            {
                return false;
            }

            try
            {
                // The frame is built before taking the lock, so the locked section covers only the
                // write; IsOpen is checked again inside because Close may have run in between.
                byte[] frame = SlcanWireProtocol.BuildCanable2FdExtendedTransmitNoBrs(canId, data);
                lock (portLock)
                {
                    if (!IsOpen)
                    {
                        return false;
                    }
                    session.Write(frame, 0, frame.Length);
                }

                // The recorder gets DLC 15 and the payload zero-padded or cut to 64 bytes, the
                // same as BuildCanable2FdExtendedTransmitNoBrs put on the wire.
                byte encodedDlc = SlcanWireProtocol.LenToDlc(64);
                byte[] canonical64 = data != null ? (byte[])data.Clone() : new byte[0];
                Array.Resize(ref canonical64, 64);

                TrafficRecorder?.OfferTransmit(
                    canId,
                    encodedDlc,
                    canonical64,
                    0,
                    _trafficLogSourceForRecorder);

                return true;
            }
            catch
            {
                // Any failure while building, writing or recording returns false; the dialog
                // appears unless it is suppressed.
                if (!SuppressTransmitErrorDialog)
                    MessageBox.Show(
                        Ican.T("ICAN.Analyzer.Slcan.TransmitFail"),
                        Ican.T("ICAN.Analyzer.Slcan.Caption"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                return false;
            }
        }

        public void ReceiveFrames()
        {
            // The unlocked check avoids the lock when already closed; the check inside the lock
            // repeats it because Close may run in between.
            if (!IsOpen)
            {
                return;
            }

            lock (portLock)
            {
                try
                {
                    if (!IsOpen)
                    {
                        return;
                    }
                    // Reads pending bytes into rxRaw and then parses every complete line; a
                    // partial line waits for the next call.
                    session.ReadInto(rxRaw, Math.Max(1, this.Timeout / 10));
                    DrainCompleteLines();
                }
                catch
                {
                    // Any read or parse error marks the analyzer closed and drops buffered bytes,
                    // so Open must be called again to resume.
                    IsOpen = false;
                    session.Close();
                    rxRaw.Clear();
                }
            }
        }

        /// <summary>Canable2 使用 CR 结尾；其余型号兼容 CRLF，消费掉尾行 LF。</summary>
        private void DrainCompleteLines()
        {
            // Example: the buffer "t1232ABCD\r\nt45" yields the line "t1232ABCD", removes the CR
            // and the following LF, and leaves "t45" for the next read.
            while (true)
            {
                int idx = -1;
                for (int i = 0; i < rxRaw.Count; i++)
                {
                    if (rxRaw[i] == (byte)'\r')
                    {
                        idx = i;
                        break;
                    }
                }
                if (idx < 0)
                {
                    return;
                }

                string line = Encoding.ASCII.GetString(rxRaw.GetRange(0, idx).ToArray());
                rxRaw.RemoveRange(0, idx + 1);
                while (rxRaw.Count > 0 && rxRaw[0] == (byte)'\n')
                {
                    rxRaw.RemoveAt(0);
                }

                // Lines that do not parse are consumed and dropped without notice. Each parsed
                // frame is recorded with timestamp 0 and no CAN-FD flags before FrameCollected
                // receives it.
                if (SlcanWireProtocol.TryParseLine(line, out uint id, out byte[] data64, out byte dlc))
                {
                    int byteCount = SlcanWireProtocol.GetDataByteCountForDlc(dlc);
                    TrafficRecorder?.OfferReceive(
                        id,
                        dlc,
                        0,
                        data64,
                        byteCount,
                        0,
                        _trafficLogSourceForRecorder);
                    FrameCollected?.Invoke(id, data64);
                }
            }
        }

        /// <summary>通道设置指令（C / S / Y / O）。</summary>
        private static class Canable2ChannelSetup
        {
            /// <summary>
            /// Data-phase rates selectable with the Y command; the requested rate is mapped to
            /// whichever of the two is nearer.
            /// </summary>
            private const uint DataBitrateFiveM = 5000000;

            private const uint DataBitrateTwoM = 2000000;

            /// <summary>标称波特率表，下标即 S 指令数字。</summary>
            private static readonly uint[] NominalBpsTable =
            {
                10000, 20000, 50000, 100000,
                125000, 250000, 500000, 750000, 1000000, 83333
            };

            /// <summary>
            /// Picks the table index with the smallest distance to the requested rate, and ties
            /// keep the lower index. Example: 80000 is 3333 from 83333 but 20000 from 100000, so
            /// digit 9 is sent. The subtraction is done in long, so it cannot overflow.
            /// </summary>
            internal static byte GetNominalCommandDigit(uint requestedNomBps)
            {
                int best = 0;
                long bestDelta = long.MaxValue;
                for (int i = 0; i < NominalBpsTable.Length; i++)
                {
                    long d = Math.Abs((long)requestedNomBps - (long)NominalBpsTable[i]);
                    if (d < bestDelta)
                    {
                        bestDelta = d;
                        best = i;
                    }
                }
                return (byte)best;
            }

            /// <summary>数据域波特率指令字符：'2'＝2Mbps，'5'＝5Mbps，取最接近者。</summary>
            internal static char GetDataBitrateCommandChar(uint requestedDatBps)
            {
                long d2 = Math.Abs((long)requestedDatBps - (long)DataBitrateTwoM);
                long d5 = Math.Abs((long)requestedDatBps - (long)DataBitrateFiveM);
                // Ties go to '2': 3500000 is 1500000 from either rate and gives '2', while 4000000
                // gives '5'.
                return d5 < d2 ? '5' : '2';
            }

            private static void WriteAsciiLine(SerialPortSession session, string line)
            {
                // Null sessions and empty lines are skipped without error; callers supply the CR
                // terminator themselves.
                if (session == null || string.IsNullOrEmpty(line))
                {
                    return;
                }
                byte[] payload = Encoding.ASCII.GetBytes(line);
                session.Write(payload, 0, payload.Length);
            }

            internal static bool TryApplyBusConfiguration(SerialPortSession session, uint nomBaud, uint datBaud)
            {
                if (session == null || !session.IsOpen)
                {
                    return false;
                }

                try
                {
                    // Sends C, S<digit>, Y<char> and O in that order, so 500000 and 2000000
                    // produce S6, Y2 and O. The short sleeps give the adapter time to act, and the
                    // final discard keeps replies to these commands out of receive parsing. No
                    // acknowledgement is read, and any exception yields false.
                    session.DiscardInBuffer();

                    // 先关闭通道再配置
                    WriteAsciiLine(session, "C\r");
                    System.Threading.Thread.Sleep(15);

                    byte nomDigit = GetNominalCommandDigit(nomBaud);
                    WriteAsciiLine(session, $"S{nomDigit.ToString(System.Globalization.CultureInfo.InvariantCulture)}\r");

                    char dataD = GetDataBitrateCommandChar(datBaud);
                    WriteAsciiLine(session, $"Y{dataD}\r");

                    WriteAsciiLine(session, "O\r");
                    System.Threading.Thread.Sleep(25);
                    session.DiscardInBuffer();
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            internal static void TryWriteCloseChannel(SerialPortSession session)
            {
                // Skipped when the port is not open; write errors are swallowed, so Close always
                // goes on to close the session.
                if (session == null || !session.IsOpen)
                {
                    return;
                }
                try
                {
                    WriteAsciiLine(session, "C\r");
                    System.Threading.Thread.Sleep(10);
                }
                catch
                {
                }
            }
        }
    }
}
