/*
 * Turns a STATUS_REQUEST1 reply payload into display text and offers typed readers for single
 * fields. The payload has fixed offsets read with BitConverter: run mode at byte 0, alarm at 1–2,
 * position 3–6, speed 7–10, torque 11–12, temperature 13–14, then optional CAN RX/TX error counts
 * at 15 and 16 and an optional position command at 17–20. The payload length, measured against 15,
 * 17 and 21 bytes, decides which optional parts appear. Format checks the minimum length and then
 * joins the per-section helpers in payload order.
 */
using System;
using System.Text;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.StatusMonitor
{
    /// <summary>STATUS_REQUEST1 应答解析为 UI 文案；与总线字段顺序一致，勿改协议偏移。</summary>
    internal static class StatusRequest1Presentation
    {
        /// <summary>全文本最少字节数：RUN_MODE(1) + ALARM(2) + 位置/速度/转矩/温度(各 4+4+2+2) = 15。</summary>
        internal const int PayloadMinLength = 15;

        /// <summary>在最小包长基础上，附加 RX_ERR、TX_ERR 各 1 字节。兼容无 CAN 错误计数的旧打包。</summary>
        internal const int PayloadWithCanErrorCountersLength = 17;

        /// <summary>17 字节之后再附加最新驱动器位置指令 P（有符号 int32，小端）；兼容 15/17 字节旧包。</summary>
        internal const int PayloadWithDriverPositionCommandLength = 21;

        /// <summary>ALARM 在包内为小端（低字节在偏移 1）。</summary>
        internal static ushort GetAlarmCodeUInt16LittleEndian(byte[] statusData)
        {
            // With fewer than 2 bytes there is no alarm byte at all, so 0 is returned.
            if (statusData == null || statusData.Length < 2) return 0;
            // With exactly 2 bytes only the low byte at offset 1 exists; {mode, 0x34} gives 0x34,
            // while {mode, 0x34, 0x12} gives 0x1234.
            if (statusData.Length < 3)
                return statusData[1];
            // BitConverter reads in the host's byte order, which matches this little-endian layout
            // on little-endian machines.
            return BitConverter.ToUInt16(statusData, 1);
        }

        internal static string FormatRunMode(byte mode)
        {
            switch (mode)
            {
                case 0:
                    return Ican.T("ICAN.Status.RunMode.Idle");
                case 1:
                    return Ican.T("ICAN.Status.RunMode.Position");
                case 2:
                    return Ican.T("ICAN.Status.RunMode.Speed");
                case 3:
                    return Ican.T("ICAN.Status.RunMode.Torque");
                // Any code outside 0 to 3 is shown with its number, e.g. 7.
                default:
                    return Ican.F("ICAN.Status.RunMode.UnknownFmt", mode);
            }
        }

        /// <summary>将 STATUS_REQUEST1 载荷格式化为多行可读文本。</summary>
        public static string Format(byte[] statusData)
        {
            if (statusData == null || statusData.Length == 0)
                return Ican.T("ICAN.Status.NoData");
            // A short payload shows the expected minimum and its raw bytes as BitConverter's
            // hyphen-separated hex, e.g. "01-00-02".
            if (statusData.Length < PayloadMinLength)
                return Ican.F("ICAN.Status.InsufficientFmt", PayloadMinLength, BitConverter.ToString(statusData));

            var sb = new StringBuilder();
            byte mode = statusData[0];
            ushort alarmWord = GetAlarmCodeUInt16LittleEndian(statusData);

            sb.AppendLine(Ican.F("ICAN.Status.RunModeFmt", FormatRunMode(mode)));
            sb.AppendLine(Ican.F("ICAN.Status.AlarmFmt", alarmWord));
            // FormatFeedbackTail ends without a newline, so one is added before the counter lines.
            sb.Append(FormatFeedbackTail(statusData));
            sb.AppendLine();
            sb.Append(FormatCanBusErrorCounters(statusData));
            // Adds nothing for payloads shorter than 21 bytes, so the text then ends at the TX
            // counter line.
            sb.Append(FormatDriverPositionCommandIfPresent(statusData));

            return sb.ToString();
        }

        /// <summary>
        /// 位置反馈（偏移 3，有符号 int32，小端）；包长不足 15 字节时视为无数据。
        /// </summary>
        internal static bool TryGetPositionFeedbackInt32LittleEndian(byte[] statusData, out int position)
        {
            position = 0;
            // Needs the full 15-byte minimum, not just the 7 bytes that reach the end of the
            // field.
            if (statusData == null || statusData.Length < PayloadMinLength)
                return false;
            position = BitConverter.ToInt32(statusData, 3);
            return true;
        }

        /// <summary>
        /// 驱动器当前输出的最新位置指令 P。
        /// 不足 21 字节的包均视为无该字段。
        /// </summary>
        internal static bool TryGetDriverPositionCommandInt32LittleEndian(byte[] statusData, out int command)
        {
            command = 0;
            if (statusData == null || statusData.Length < PayloadWithDriverPositionCommandLength)
                return false;
            // The command starts right after the two counter bytes, at offset 17.
            command = BitConverter.ToInt32(statusData, PayloadWithCanErrorCountersLength);
            return true;
        }

        /// <summary>若 STATUS_REQUEST1 应答包较长（含末尾位置指令 P），格式化为可拼接在状态文本后的一行；否则返回空串。</summary>
        internal static string FormatDriverPositionCommandIfPresent(byte[] statusData)
        {
            if (statusData == null || statusData.Length < PayloadWithDriverPositionCommandLength)
                return string.Empty;
            // The result starts with a newline so it can be added straight after the TX counter
            // line.
            int command = BitConverter.ToInt32(statusData, PayloadWithCanErrorCountersLength);
            return Environment.NewLine + Ican.F("ICAN.Status.PositionCommandFmt", command);
        }

        /// <summary>
        /// 始终输出一行驱动器位置指令；包中无该字段时输出缺失提示。
        /// </summary>
        internal static string FormatDriverPositionCommandLineAlways(byte[] statusData)
        {
            int command;
            if (statusData != null && TryGetDriverPositionCommandInt32LittleEndian(statusData, out command))
                return Ican.F("ICAN.Status.PositionCommandFmt", command);
            return Ican.T("ICAN.Status.PositionCommandMissing");
        }

        internal static string FormatFeedbackTail(byte[] statusData)
        {
            // No length check here: the caller must supply at least 15 bytes, as Format does, or
            // BitConverter throws.
            int position = BitConverter.ToInt32(statusData, 3);
            int speed = BitConverter.ToInt32(statusData, 7);
            short torque = BitConverter.ToInt16(statusData, 11);
            short temperatureC = BitConverter.ToInt16(statusData, 13);

            var sb = new StringBuilder();
            sb.AppendLine(Ican.F("ICAN.Status.PositionFeedbackFmt", position));
            sb.AppendLine(Ican.F("ICAN.Status.SpeedFeedbackFmt", speed));
            sb.AppendLine(Ican.F("ICAN.Status.TorqueFeedbackFmt", torque));
            sb.Append(Ican.F("ICAN.Status.TemperatureFmt", temperatureC));
            return sb.ToString();
        }

        /// <summary>
        /// 自第 16 字节起为 RX 格式错误数、TX 格式错误数（各 1 字节）。
        /// </summary>
        internal static string FormatCanBusErrorCounters(byte[] statusData)
        {
            if (statusData == null || statusData.Length < PayloadMinLength)
                return string.Empty;
            // A 15- or 16-byte payload has no complete counter pair, so both counters show a dash.
            if (statusData.Length < PayloadWithCanErrorCountersLength)
            {
                return Ican.F("ICAN.Status.CanRxErrFmt", "—") + Environment.NewLine
                       + Ican.F("ICAN.Status.CanTxErrFmt", "—");
            }
            // The counters are the two bytes right after the temperature field.
            byte rxFormatError = statusData[15];
            byte txFormatError = statusData[16];
            return Ican.F("ICAN.Status.CanRxErrFmt", rxFormatError) + Environment.NewLine
                   + Ican.F("ICAN.Status.CanTxErrFmt", txFormatError);
        }
    }
}
