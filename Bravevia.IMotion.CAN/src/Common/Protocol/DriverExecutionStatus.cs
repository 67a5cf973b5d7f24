/*
 * Maps the first body byte of a driver reply to a status code and to display text. Codes 0 and 1
 * mean success and in progress, and 0xFE and 0xFF are produced on the host side. Other codes can
 * be given custom text at runtime through a shared concurrent registry. Format consults that
 * registry before falling back to generic localized formats.
 */
using System;
using System.Collections.Concurrent;

namespace Bravevia.IMotion.CAN.Common.Protocol
{
    /// <summary>驱动器应答正文首字节的执行状态码。</summary>
    public static class DriverExecutionStatus
    {
        public const byte Success = 0;

        public const byte InProgress = 1;

        /// <summary>上位机扩展码：轮询超时。</summary>
        public const byte HostSyntheticPollTimeout = 0xFE;

        /// <summary>上位机扩展码：无应答。</summary>
        public const byte HostSyntheticNoResponse = 0xFF;

        /// <summary>
        /// Shared by all callers for the life of the process; registering the same code again
        /// overwrites its text.
        /// </summary>
        private static readonly ConcurrentDictionary<byte, string> DeviceFailureMessages = new ConcurrentDictionary<byte, string>();

        /// <summary>登记设备失败码对应的说明文字。</summary>
        public static void RegisterDeviceFailureMessage(byte code, string message)
        {
            // Codes with fixed meanings are refused; Format would reach its fixed cases before the
            // registry in any case.
            if (code == Success || code == InProgress)
            {
                throw new ArgumentOutOfRangeException("code", "不可登记成功(0)或进行中(1)的别名。");
            }

            if (code == HostSyntheticPollTimeout || code == HostSyntheticNoResponse)
            {
                throw new ArgumentOutOfRangeException("code", "不可占用上位机扩展码 0xFE/0xFF。");
            }

            if (string.IsNullOrWhiteSpace(message))
            {
                throw new ArgumentException("说明不能为空。", "message");
            }

            // Stored trimmed, so "  Overcurrent " becomes "Overcurrent".
            DeviceFailureMessages[code] = message.Trim();
        }

        /// <summary>从带长度前缀的数据区中取正文首字节作为状态；失败时状态为 0xFF。</summary>
        public static bool TryParseFirstByteFromLengthPrefixedFrame(byte[] dataField64, out byte status)
        {
            // Starts at the no-response code, so callers see 0xFF whenever parsing fails,
            // including when the body is empty.
            status = HostSyntheticNoResponse;
            byte[] payload;
            if (!NodeProtocolPayload.TryGetPayloadAfterLength(dataField64, out payload) || payload.Length < 1)
            {
                return false;
            }

            status = payload[0];
            return true;
        }

        public static string Format(byte status)
        {
            switch (status)
            {
                case Success:
                    return Localization.Ican.T("ICAN.Protocol.ExecStatus.Success");
                case InProgress:
                    return Localization.Ican.T("ICAN.Protocol.ExecStatus.InProgress");
                case HostSyntheticNoResponse:
                    return Localization.Ican.T("ICAN.Protocol.ExecStatus.NoResponse");
                case HostSyntheticPollTimeout:
                    return Localization.Ican.T("ICAN.Protocol.ExecStatus.PollTimeout");
            }

            string registered;
            // Registered text takes precedence over the generic formats for codes 2 to 253.
            if (DeviceFailureMessages.TryGetValue(status, out registered))
            {
                return registered;
            }

            // Code 2 without registered text gets its own not-executable format.
            if (status == 2)
            {
                return Localization.Ican.F("ICAN.Protocol.ExecStatus.NotExecutableFmt", new object[] { status });
            }

            // Code 2 is already handled above, so in practice this branch covers 3 to 253.
            if (status >= 2 && status <= 253)
            {
                return Localization.Ican.F("ICAN.Protocol.ExecStatus.ErrorCodeFmt", new object[] { status });
            }

            return Localization.Ican.F("ICAN.Protocol.ExecStatus.StatusCodeFmt", new object[] { status });
        }

        public static bool IsSuccess(byte status) => status == Success;

        public static bool IsInProgress(byte status) => status == InProgress;
    }
}
