/*
 * Splits a raw oscilloscope sample payload into per-channel lists of numbers.
 * TryParseMultiWavePayload checks the channel widths and payload length, then walks the payload
 * row by row. ReadValue decodes each little-endian value as signed, unsigned or float.
 */
using System;
using System.Collections.Generic;

namespace Bravevia.IMotion.CAN.Wave
{
    /// <summary>
    /// 0x02A7 示波数据正文解析：正文由若干采样行组成，每行按通道顺序依次存放各通道的值（小端序，宽度见 0x01A6 配置）。
    /// </summary>
    internal static class Waveform02A7PayloadPresentation
    {
        /// <summary>采样值的解释方式（缺省为有符号整数）。</summary>
        public enum CaptureValueFormat
        {
            /// <summary>
            /// Value 0, so default(CaptureValueFormat) and any missing format entry mean signed.
            /// </summary>
            SignedInteger = 0,
            UnsignedInteger,
            Float32
        }

        /// <summary>
        /// 把一次轮询得到的正文按行拆开，每个通道的值追加到 <paramref name="perChannel"/> 对应列表。
        /// 正文长度须为行宽的整数倍。
        /// </summary>
        /// <param name="payload">长度字节之后的正文。</param>
        /// <param name="widths">每通道字节宽度（1/2/4）。</param>
        /// <param name="formats">每通道值格式；可为 null 或短于通道数（缺省有符号整数）。</param>
        /// <param name="perChannel">每通道一个输出列表。</param>
        /// <param name="rows">解析出的行数。</param>
        public static bool TryParseMultiWavePayload(byte[] payload, byte[] widths, CaptureValueFormat[] formats, List<double>[] perChannel, out int rows)
        {
            rows = 0;
            // Extra lists beyond widths.Length are ignored; fewer lists than widths is rejected.
            if (payload == null || widths == null || widths.Length == 0 || perChannel == null || perChannel.Length < widths.Length)
            {
                return false;
            }

            int rowWidth = 0;
            foreach (var w in widths)
            {
                if (w != 1 && w != 2 && w != 4)
                {
                    return false;
                }
                rowWidth += w;
            }

            // Example: widths {2, 4} give a row width of 6, so 18 bytes give 3 rows and 20 bytes
            // fail; an empty payload succeeds with 0 rows.
            if (payload.Length % rowWidth != 0)
            {
                return false;
            }

            int count = payload.Length / rowWidth;
            int p = 0;
            for (int r = 0; r < count; r++)
            {
                for (int ch = 0; ch < widths.Length; ch++)
                {
                    var fmt = formats != null && ch < formats.Length ? formats[ch] : CaptureValueFormat.SignedInteger;
                    // A null list skips storing, but p still advances so later channels stay
                    // aligned.
                    perChannel[ch]?.Add(ReadValue(payload, p, widths[ch], fmt));
                    p += widths[ch];
                }
            }

            // rows stays 0 on any failure; lists may already hold values only on success, since
            // all checks run before parsing.
            rows = count;
            return true;
        }

        /// <summary>
        /// Float32 takes effect only at width 4; at widths 1 and 2 it reads as signed.
        /// </summary>
        private static double ReadValue(byte[] b, int offset, int width, CaptureValueFormat fmt)
        {
            switch (width)
            {
                case 1:
                    return fmt == CaptureValueFormat.UnsignedInteger ? b[offset] : (sbyte)b[offset];
                case 2:
                    {
                        // Example: bytes FE FF give 0xFFFE, which is 65534 unsigned or -2 signed.
                        var u = (ushort)(b[offset] | (b[offset + 1] << 8));
                        return fmt == CaptureValueFormat.UnsignedInteger ? u : (short)u;
                    }
                default:
                    {
                        var u = (uint)(b[offset] | (b[offset + 1] << 8) | (b[offset + 2] << 16) | (b[offset + 3] << 24));
                        if (fmt == CaptureValueFormat.Float32)
                        {
                            // GetBytes and ToSingle use the same machine byte order, so the 32
                            // bits are reinterpreted unchanged as an IEEE float.
                            return BitConverter.ToSingle(BitConverter.GetBytes(u), 0);
                        }
                        return fmt == CaptureValueFormat.UnsignedInteger ? u : (int)u;
                    }
            }
        }
    }
}
