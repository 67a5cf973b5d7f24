/*
 * Turns one captured CAN FD sample into a display row of preformatted strings for a traffic log
 * grid. FromSample is the only way to build a row: it converts the sample's UTC tick timestamp to
 * local time, masks the identifier and picks direction and protocol text. It then hex-formats the
 * payload through FormatDataHex. Every property is set once there and is read-only afterwards.
 */
using System;
using System.Globalization;
using System.Text;

namespace Bravevia.IMotion.CAN.Common.Device
{
    /// <summary>CAN FD 通信日志行数据模型（当前仅显示扩展数据帧）.</summary>
    public sealed class CanTrafficLogRow
    {
        public string AnalyzerSource { get; private set; }
        public string TimeText { get; private set; }
        public string Direction { get; private set; }
        public bool IsTransmit { get; private set; }
        public string FrameKind { get; private set; }
        public string Protocol { get; private set; }
        public string IdHex { get; private set; }
        public string DlcText { get; private set; }
        public string DataHex { get; private set; }

        /// <summary>
        /// Every row reports an extended data frame, and only the BRS flag changes the protocol
        /// text. A null or blank analyzer source becomes a dash.
        /// </summary>
        public static CanTrafficLogRow FromSample(CanTrafficRawSample s, string analyzerSource)
        {
            var utc = new DateTime(s.EnqueueTicks, DateTimeKind.Utc);
            var local = utc.ToLocalTime();
            // Keeps the low 29 bits, the width of an extended CAN identifier, so higher bits never
            // show; e.g. 0x9ABCDEF0 is shown as 1ABCDEF0.
            uint shown = s.CanId & 0x1FFFFFFFu;
            string src = (analyzerSource ?? string.Empty).Trim();
            return new CanTrafficLogRow
            {
                AnalyzerSource = src.Length > 0 ? src : "—",
                TimeText = local.ToString("HH:mm:ss.ffffff", CultureInfo.InvariantCulture),
                Direction = s.IsReceive ? "接收" : "发送",
                IsTransmit = !s.IsReceive,
                FrameKind = "扩展 数据",
                Protocol = CanIdEncoding.HasBrs(s.CanFdFlags) ? "CANFD+BRS" : "CANFD",
                IdHex = string.Format(CultureInfo.InvariantCulture, "{0:X8}", shown),
                DlcText = s.DataByteCount.ToString(CultureInfo.InvariantCulture),
                DataHex = FormatDataHex(s.Data64, s.DataByteCount)
            };
        }

        /// <summary>
        /// Prints at most count bytes and never more than the array holds, as uppercase pairs
        /// separated by single spaces; count 3 over {0x0A, 0xFF, 0x01, ...} gives "0A FF 01". Null
        /// data or a count of zero or less gives an empty string.
        /// </summary>
        private static string FormatDataHex(byte[] data, int count)
        {
            if (data == null || count <= 0)
                return string.Empty;
            int n = Math.Min(count, data.Length);
            var sb = new StringBuilder(n * 3);
            for (int i = 0; i < n; i++)
            {
                if (i > 0)
                    sb.Append(' ');
                sb.Append(data[i].ToString("X2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }
    }
}
