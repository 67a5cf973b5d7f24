/*
 * Converts between CAN frames and SLCAN text lines for CANable2-style adapters.
 * BuildCanable2FdExtendedTransmitNoBrs always emits a 64-byte extended CAN-FD 'D' line.
 * TryParseLine dispatches on the first character to the CAN-FD or the classic parser, and each
 * returns the masked ID, the DLC digit and a 64-byte zero-padded payload. LenToDlc and
 * GetDataByteCountForDlc map between byte counts and the 4-bit DLC code in the two directions.
 */
using System;
using System.Globalization;

namespace Bravevia.IMotion.CAN.Common.Device
{
    /// <summary>
    /// SLCAN / CANable2 文本线协议解析与组包。
    /// </summary>
    internal static class SlcanWireProtocol
    {
        /// <summary>
        /// The index is the DLC code and the value the payload byte count: codes 0 to 8 are
        /// literal, and 9 to 15 step through 12, 16, 20, 24, 32, 48 and 64.
        /// </summary>
        private static readonly int[] DlcToDataLength =
        {
            0, 1, 2, 3, 4, 5, 6, 7, 8,
            12, 16, 20, 24, 32, 48, 64
        };

        internal static int GetDataByteCountForDlc(byte dlc)
        {
            // Codes above 15 are treated as the 64-byte maximum instead of failing.
            if (dlc >= DlcToDataLength.Length)
            {
                return 64;
            }
            return DlcToDataLength[dlc];
        }

        /// <summary>将数据域字节数映射为 CAN-FD DLC（CANable / ISO CAN FD DLC 表）。</summary>
        internal static byte LenToDlc(byte len)
        {
            // Rounds a length up to the next size a DLC can express, so 10 bytes give DLC 9 (12
            // bytes) and 33 give DLC 14 (48 bytes); anything above 48 gives 15.
            if (len <= 8)
            {
                return len;
            }
            if (len <= 12)
            {
                return 9;
            }
            if (len <= 16)
            {
                return 10;
            }
            if (len <= 20)
            {
                return 11;
            }
            if (len <= 24)
            {
                return 12;
            }
            if (len <= 32)
            {
                return 13;
            }
            if (len <= 48)
            {
                return 14;
            }
            return 15;
        }

        /// <summary>
        /// CANable2 扩展 CAN-FD 帧文本（BRS=0）。数据域参与发送的字节数见 <see cref="LenToDlc"/>、<see cref="GetDataByteCountForDlc"/>。
        /// data64 固定按 64 字节发送：不足 64 字节则补 0x00，超出部分截去，DLC=15。
        /// </summary>
        internal static byte[] BuildCanable2FdExtendedTransmitNoBrs(uint canId29, byte[] data64)
        {
            // The input is copied and resized to 64, so null becomes 64 zero bytes and longer
            // arrays are cut; the DLC is therefore always 15, and all 64 bytes are sent.
            byte[] d = data64 != null ? (byte[])data64.Clone() : new byte[0];
            Array.Resize(ref d, 64);

            byte dlc = LenToDlc((byte)d.Length);
            int payloadBytes = GetDataByteCountForDlc(dlc);

            // Capacity covers 1 type char, 8 ID digits, 1 DLC digit and the CR, plus two hex
            // digits per byte: 11 + 128 = 139 chars.
            var sb = new System.Text.StringBuilder(11 + payloadBytes * 2);
            sb.Append('D');
            // Example: ID 0x12345678 with all-zero data becomes "D12345678F" followed by 128 zeros
            // and a CR; any bits above bit 28 are masked off first.
            sb.Append((canId29 & CanIdEncoding.IdMask).ToString("X8", CultureInfo.InvariantCulture));
            sb.Append((dlc & 0x0F).ToString("X1", CultureInfo.InvariantCulture));
            for (int i = 0; i < payloadBytes; i++)
            {
                sb.Append(d[i].ToString("X2", CultureInfo.InvariantCulture));
            }
            sb.Append('\r');
            return System.Text.Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>
        /// 解析一行 SLCAN 文本（不含结尾 '\\r'）。支持标准/扩展 CAN-FD（d/D/b/B）及经典 r/R、t/T。
        /// </summary>
        internal static bool TryParseLine(string line, out uint canId, out byte[] data64, out byte dlc)
        {
            canId = 0;
            data64 = null;
            dlc = 0;

            if (string.IsNullOrEmpty(line))
            {
                return false;
            }

            // Surrounding whitespace is trimmed; fewer than two characters cannot hold a type
            // letter and an ID.
            line = line.Trim();
            if (line.Length < 2)
            {
                return false;
            }

            char type = line[0];
            // The lower-case letters d and b take 3-digit standard IDs, and the upper-case D and B
            // take 8-digit extended IDs.
            if (type == 'd' || type == 'D' || type == 'b' || type == 'B')
            {
                return TryParseCanable2FdLine(line, out canId, out data64, out dlc);
            }
            // Lines starting with r or R are parsed exactly like t and T, including any data
            // digits after the DLC.
            if (type == 'r')
            {
                return TryParseClassicExt(line, extended: false, out canId, out data64, out dlc);
            }
            if (type == 'R')
            {
                return TryParseClassicExt(line, extended: true, out canId, out data64, out dlc);
            }
            if (type == 't')
            {
                return TryParseClassicExt(line, extended: false, out canId, out data64, out dlc);
            }
            if (type == 'T')
            {
                return TryParseClassicExt(line, extended: true, out canId, out data64, out dlc);
            }
            return false;
        }

        private static bool TryParseCanable2FdLine(string line, out uint canId, out byte[] data64, out byte dlc)
        {
            canId = 0;
            data64 = null;
            dlc = 0;

            char type = line[0];
            bool ext = (type == 'D' || type == 'B');
            // The minimum length covers the type letter, the ID digits and the DLC digit; the data
            // part may then be empty for DLC 0.
            int idHex = ext ? 8 : 3;

            if (line.Length < 1 + idHex + 1)
            {
                return false;
            }

            int p = 1;
            if (!uint.TryParse(line.Substring(p, idHex), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint rawId))
            {
                return false;
            }
            p += idHex;

            // The DLC is a single hex digit, 0 to F; a non-hex character fails the line.
            if (!byte.TryParse(line.Substring(p, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out dlc))
            {
                return false;
            }
            p++;

            string hex = p < line.Length ? line.Substring(p) : string.Empty;
            // An odd number of data digits fails the line, while extra digits beyond what the DLC
            // needs are ignored. Example: "D000001238" followed by 16 digits parses as ID 0x123
            // and DLC 8 with 8 bytes.
            if ((hex.Length & 1) == 1)
            {
                return false;
            }

            int want = GetDataByteCountForDlc(dlc);
            if (hex.Length < want * 2)
            {
                return false;
            }

            byte[] bytes = new byte[want];
            for (int i = 0; i < want; i++)
            {
                if (!byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    return false;
                }
            }

            // Standard IDs keep 11 bits and extended IDs 29, so a 3-digit "FFF" becomes 0x7FF; the
            // payload is zero-padded to 64 bytes.
            canId = ext ? (rawId & CanIdEncoding.IdMask) : (rawId & 0x7FFu);
            data64 = new byte[64];
            Array.Copy(bytes, data64, Math.Min(bytes.Length, data64.Length));
            return true;
        }

        /// <summary>
        /// 经典 CAN 2.0 文本帧（CANable 兼容），数据域最多 8 字节。
        /// </summary>
        private static bool TryParseClassicExt(string line, bool extended, out uint canId, out byte[] data64, out byte dlc)
        {
            canId = 0;
            data64 = null;
            dlc = 0;

            // The classic parser caps the payload at 8 bytes even when the DLC digit is 9 to F.
            // Unlike the CAN-FD parser, it accepts an odd number of data digits and ignores the
            // extras.
            if (extended)
            {
                // R 或 T + 8 hex ID + 1 dlc + data
                if (line.Length < 1 + 8 + 1)
                {
                    return false;
                }

                if (!uint.TryParse(line.Substring(1, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint raw))
                {
                    return false;
                }
                if (!byte.TryParse(line.Substring(9, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out dlc))
                {
                    return false;
                }

                string hex = line.Length > 10 ? line.Substring(10) : string.Empty;
                // Example: DLC F maps to 64 bytes but is capped to 8, so 16 data digits are read
                // while the dlc output stays 15.
                int want = Math.Min(GetDataByteCountForDlc(dlc), 8);
                if (hex.Length < want * 2)
                {
                    return false;
                }

                byte[] bytes = new byte[want];
                for (int i = 0; i < want; i++)
                {
                    if (!byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                    {
                        return false;
                    }
                }

                canId = raw & CanIdEncoding.IdMask;
                data64 = new byte[64];
                Array.Copy(bytes, data64, bytes.Length);
                return true;
            }

            // r 或 t + 3 hex ID + 1 dlc + data
            if (line.Length < 1 + 3 + 1)
            {
                return false;
            }

            if (!uint.TryParse(line.Substring(1, 3), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint raw3))
            {
                return false;
            }
            if (!byte.TryParse(line.Substring(4, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out dlc))
            {
                return false;
            }

            string hex3 = line.Length > 5 ? line.Substring(5) : string.Empty;
            int want3 = Math.Min(GetDataByteCountForDlc(dlc), 8);
            if (hex3.Length < want3 * 2)
            {
                return false;
            }

            byte[] bytes3 = new byte[want3];
            for (int i = 0; i < want3; i++)
            {
                if (!byte.TryParse(hex3.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes3[i]))
                {
                    return false;
                }
            }

            // Standard IDs keep their low 11 bits, so 3-digit values above 0x7FF, such as 0xFFF,
            // become 0x7FF.
            canId = raw3 & 0x7FFu;
            data64 = new byte[64];
            Array.Copy(bytes3, data64, bytes3.Length);
            return true;
        }
    }
}
