/*
 * Drives a CAN FD adapter over a serial port, using fixed 22-byte configuration frames and
 * delimited data frames that ZqwlWireProtocol builds and parses. A device is found by opening each
 * COM port in name order at each probe rate and asking for its serial number; the instanceIndex-th
 * port that answers is chosen. Open then reopens that port, sends the bit-rate setting and a
 * system-control frame, and marks the analyzer open. Transmit and ReceiveFrames share the session
 * and rxBuffer under portLock, and a receive failure closes the analyzer.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Bravevia.IMotion.CAN.Common.Device
{
    /// <summary>
    /// ZQWL-USBCANFD / 兼容：USB CDC 虚拟串口 +「厂商/示例」定界协议（<b>非</b> ZLGCAN.dll）。
    /// </summary>
    public sealed class ZqwlUsbCanFdAnalyzer : ICANFDAnalyzer
    {
        /// <summary>
        /// Reused across opens; Open and Close touch it only while holding portLock.
        /// </summary>
        private readonly SerialPortSession session = new SerialPortSession();
        /// <summary>
        /// Holds raw bytes between ReceiveFrames calls, so a frame split across two reads is
        /// completed on a later call.
        /// </summary>
        private readonly List<byte> rxBuffer = new List<byte>(4096);
        private readonly object portLock = new object();

        public byte Index { get; set; }

        public bool IsOpen { get; private set; }

        public string SerialNumber { get; private set; }

        public string AnalyzerKindCaption
        {
            get { return "智嵌物联 ZQWL-USBCANFD（CDC 二进制协议）"; }
        }

        public uint NomBaud { get; private set; }

        public uint DatBaud { get; private set; }

        public bool SuppressTransmitErrorDialog { get; set; }

        public bool SupportUpgrade { get { return false; } }

        public event Action<uint, byte[]> FrameCollected;

        public CanTrafficRecorder TrafficRecorder { get; set; }

        /// <summary>
        /// In milliseconds; ReceiveFrames reads for a tenth of it, so the default 500 gives 50 ms
        /// per call.
        /// </summary>
        public int Timeout { get; set; } = 500;

        /// <summary>
        /// Tried in this order during probing; Open moves the rate that answered the handshake to
        /// the front.
        /// </summary>
        private static readonly int[] SerialProbeBauds = { 1000000, 115200, 921600, 460800, 9600 };

        /// <summary>按系统 <b>SerialPort.GetPortNames()</b>（与设备管理器的 COM 名一致）枚举，握手通过后才算有效设备。</summary>
        public static bool TryProbeDevice(byte instanceIndex, uint arbitrationAndDataBaud, out string serialNumber)
        {
            serialNumber = null;
            int hit = 0;
            // Ports are sorted case-insensitively so that the same index picks the same port
            // between calls, and ports that fail the handshake are not counted. For example, if
            // COM3 is silent and COM5 answers, index 0 selects COM5.
            foreach (string pn in SerialPort.GetPortNames().OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
            {
                if (!TryHandshakeReadSerial(pn, out string s, out int _))
                    continue;
                if (hit == instanceIndex)
                {
                    serialNumber = s;
                    return true;
                }
                hit++;
            }

            return false;
        }

        private static bool TryHandshakeReadSerial(string portName, out string serialNumber, out int baudUsedBps)
        {
            serialNumber = null;
            baudUsedBps = 0;
            SerialPortSession tmp = new SerialPortSession();
            try
            {
                // Each rate that opens costs about 400 ms of reading, so a port that never answers
                // can take around two seconds across the five rates.
                foreach (int rate in SerialProbeBauds)
                {
                    // An exception at one rate is swallowed and the next rate is tried.
                    try
                    {
                        tmp.Close();
                        if (!tmp.TryOpen(portName, rate))
                            continue;
                        // Pending input is dropped so that only bytes arriving after the request
                        // are searched for a reply.
                        tmp.DiscardInBuffer();
                        tmp.Write(ZqwlWireProtocol.BuildReadSerialRequest(), 0, 22);
                        List<byte> acc = new List<byte>(256);
                        tmp.ReadInto(acc, 400);
                        if (!ZqwlWireProtocol.TryFindConfigResponse(acc, out byte[] b)
                            || b == null
                            || b.Length < 4)
                            continue;
                        // The third byte is the echoed function code; only a reply to the 0x41
                        // request counts.
                        if (b[2] != 0x41)
                            continue;

                        // Takes up to 16 printable ASCII bytes from the payload; an empty result
                        // falls back to a fixed name.
                        string s = ZqwlWireProtocol.ExtractAsciiPayload(b, 0, 16) ?? "ZQWL";
                        serialNumber = s;
                        baudUsedBps = rate;
                        return true;
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                // The temporary session is closed before returning in every case, so Open can
                // reopen the same port.
                tmp.Close();
                tmp.Dispose();
            }

            return false;
        }

        /// <summary>
        /// Runs the same search as TryProbeDevice but also returns the port name and the rate that
        /// answered.
        /// </summary>
        private static bool TryResolvePort(byte instanceIndex, uint nomBaudIgnored, out string portName, out string serial,
            out int serialBaudBps)
        {
            portName = null;
            serial = null;
            serialBaudBps = 0;
            int hit = 0;
            foreach (string pn in SerialPort.GetPortNames().OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
            {
                if (!TryHandshakeReadSerial(pn, out string s, out int b))
                    continue;
                if (hit == instanceIndex)
                {
                    portName = pn;
                    serial = s;
                    serialBaudBps = b;
                    return true;
                }
                hit++;
            }

            return false;
        }

        public bool Open(uint nomBaud, uint datBaud)
        {
            // Closing first resets IsOpen and clears rxBuffer, so a failed Open leaves the
            // analyzer closed.
            Close();
            if (!TryResolvePort(Index, nomBaud, out string pName, out string s, out int serialBaud))
                return false;

            SerialNumber = s;
            Exception last = null;
            lock (portLock)
            {
                // If the handshake answered at 115200, the order becomes 115200, 1000000, 921600,
                // 460800, 9600.
                IEnumerable<int> tryRates = serialBaud > 0
                    ? new[] { serialBaud }.Concat(SerialProbeBauds.Where(b => b != serialBaud))
                    : SerialProbeBauds;
                foreach (int br in tryRates)
                {
                try
                {
                    if (!session.TryOpen(pName, br))
                        continue;
                    session.DiscardInBuffer();
                    rxBuffer.Clear();
                    // Packs both rates into one byte; for example, 500000 and 2000000 become 0x22.
                    byte nd = ZqwlWireProtocol.EncodeNomDataNibbles(nomBaud, datBaud);
                    session.Write(ZqwlWireProtocol.BuildSetCanParams(0, nd), 0, 22);
                    // The replies to each configuration write are read for a fixed time and then
                    // discarded; their content is not checked.
                    session.ReadInto(rxBuffer, 200);
                    rxBuffer.Clear();
                    session.Write(ZqwlWireProtocol.BuildSystemControlSaveAndEnableCan0(), 0, 22);
                    session.ReadInto(rxBuffer, 300);
                    DrainConfigAcks();
                    rxBuffer.Clear();
                    NomBaud = nomBaud;
                    DatBaud = datBaud;
                    IsOpen = true;
                    // IsOpen becomes true only here, after both configuration frames were written
                    // without an exception.
                    return true;
                }
                catch (Exception ex)
                {
                    // A failure at this rate closes the session and moves on; the last exception
                    // feeds the message shown below.
                    last = ex;
                    session.Close();
                }
                }
            }

            if (!SuppressTransmitErrorDialog)
            {
                // last is null only when no rate opened the port; in that case the port name is
                // reported instead.
                string msg = last != null ? Localization.Ican.F("ICAN.Analyzer.Zqwl.OpenFailFmt", last.Message) : Localization.Ican.F("ICAN.Analyzer.Serial.OpenPortFailFmt", pName);
                MessageBox.Show(msg, "ZQWL", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return false;
        }

        private void DrainConfigAcks()
        {
            // Each successful call removes one complete 22-byte frame and everything before it
            // from rxBuffer.
            while (ZqwlWireProtocol.TryFindConfigResponse(rxBuffer, out _))
            {
                // 丢弃 0x42/0x44 等 ACK
            }
        }

        public bool Close()
        {
            lock (portLock)
            {
                IsOpen = false;
                session.Close();
                rxBuffer.Clear();
            }

            return true;
        }

        public bool Transmit(uint canId, byte[] data)
        {
            if (!IsOpen)
                return false;

            // The data is copied and then padded or cut to 64 bytes, so the DLC is always 15 and
            // every frame carries 64 data bytes.
            byte[] payload = data != null ? (byte[])data.Clone() : new byte[0];
            Array.Resize(ref payload, 64);
            byte dlc = ZqwlWireProtocol.LenToDlc((byte)payload.Length);

            try
            {
                lock (portLock)
                {
                    // Checked again inside the lock because Close or a receive failure may have
                    // run since the first check.
                    if (!IsOpen)
                        return false;
                    byte[] pkt = ZqwlWireProtocol.BuildCanFdDataFrame(0, canId, dlc, payload, payload.Length);
                    session.Write(pkt, 0, pkt.Length);
                }

                // Recorded outside the lock, only after the write succeeded, with flags 0.
                TrafficRecorder?.OfferTransmit(canId, dlc, payload, 0, CanTrafficLogSourceFormatting.Format(this));
                return true;
            }
            catch
            {
                if (!SuppressTransmitErrorDialog)
                    MessageBox.Show(Localization.Ican.T("ICAN.Analyzer.Zqwl.TransmitFail"), Localization.Ican.T("ICAN.Analyzer.Zqwl.Caption"), MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                return false;
            }
        }

        public void ReceiveFrames()
        {
            if (!IsOpen)
                return;

            lock (portLock)
            {
                try
                {
                    if (!IsOpen)
                        return;
                    // Reads for at least 1 ms even when Timeout is below 10.
                    session.ReadInto(rxBuffer, Math.Max(1, Timeout / 10));
                    for (;;)
                    {
                        // Each call yields at most one frame; the loop stops once no complete
                        // frame remains, and partial bytes stay for the next call.
                        if (!ZqwlWireProtocol.TryExtractCanOrDropHeartbeat(rxBuffer, out uint id, out List<byte[]> list))
                            break;
                        foreach (byte[] d in list)
                        {
                            // Always DLC 15, because the extracted payload is always a 64-byte
                            // array.
                            byte dlc = ZqwlWireProtocol.LenToDlc(64);
                            // 无时间戳，填 0。
                            TrafficRecorder?.OfferReceive(id, dlc, 0u, d, 64, 0,
                                CanTrafficLogSourceFormatting.Format(this));
                            FrameCollected?.Invoke(id, d);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any read or parse error closes the analyzer; the lock is re-entrant, so
                    // Close can take portLock again on this thread.
                    Close();
                }
            }
        }
    }
}
