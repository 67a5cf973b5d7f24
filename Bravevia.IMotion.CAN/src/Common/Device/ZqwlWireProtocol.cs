/*
 * Builds and parses the byte formats used with the serial CAN FD adapter. Configuration uses fixed
 * 22-byte frames bounded by I; and E., carrying a function code and a read/write flag. CAN data
 * uses variable-length frames that start with 0x5A and end with 0xA5. Both parsers work on a
 * shared List<byte>, remove what they skip or return from its front, and leave incomplete data in
 * place for the next call.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Bravevia.IMotion.CAN.Common.Device
{
    /// <summary>ZQWL USB CAN FD 固定 22 字节配置帧：I; ... E.（私有 CAN 类）。</summary>
    internal static class ZqwlWireProtocol
    {
        internal const byte Header0 = 0x49; // I
        internal const byte Header1 = 0x3B; // ;
        internal const byte Tail0 = 0x45; // E
        internal const byte Tail1 = 0x2E; // .

        internal const byte RwRead = 0x52; // R
        internal const byte RwWrite = 0x57; // W

        /// <summary>CAN 数据帧定界符。</summary>
        internal const byte CanDataStart = 0x5A;
        internal const byte CanDataEnd = 0xA5;

        // ---------- 无 ZLG 专用 DLL 时，按厂商示例实现的「二进制私有协议」 ----------

        private static readonly int[] DlcToDataLength = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 20, 24, 32, 48, 64 };

        /// <summary>
        /// Any DLC of 16 or more gives 64, so a raw 7-bit length field of 0x40 also maps to 64.
        /// </summary>
        internal static int GetDataByteCountForDlc(byte dlc)
        {
            if (dlc >= DlcToDataLength.Length)
                return 64;
            return DlcToDataLength[dlc];
        }

        /// <summary>
        /// Rounds up to the next valid length; 13 gives 10 (16 bytes), and 49 or more gives 15.
        /// </summary>
        internal static byte LenToDlc(byte len)
        {
            if (len <= 8) return len;
            if (len <= 12) return 9;
            if (len <= 16) return 10;
            if (len <= 20) return 11;
            if (len <= 24) return 12;
            if (len <= 32) return 13;
            if (len <= 48) return 14;
            return 15;
        }

        /// <summary>波特率配置字：高 4 位为仲裁域，低 4 位为数据域。</summary>
        internal static byte EncodeNomDataNibbles(uint nomBaud, uint datBaud)
        {
            // For example, 500000 and 2000000 give nibbles 2 and 2, so the byte is 0x22; 1000000
            // and 5000000 give 0x00.
            byte nom = MapNomNibble(nomBaud);
            byte dat = MapDatNibble(datBaud);
            return (byte)((nom << 4) | dat);
        }

        /// <summary>仲裁域速率近似映射到高 4 位。</summary>
        private static byte MapNomNibble(uint b)
        {
            // Thresholds are checked from the top down, so a rate takes the first band it reaches;
            // anything below 9000 gives 14, so the result always fits in 4 bits.
            if (b >= 950000) return 0;
            if (b >= 760000) return 1;
            if (b >= 450000) return 2;
            if (b >= 360000) return 3;
            if (b >= 220000) return 4;
            if (b >= 180000) return 5;
            if (b >= 110000) return 6;
            if (b >= 90000) return 7;
            if (b >= 45000) return 8;
            if (b >= 36000) return 9;
            if (b >= 22000) return 10;
            if (b >= 18000) return 11;
            if (b >= 13000) return 12;
            if (b >= 9000) return 13;
            return 14;
        }

        private static byte MapDatNibble(uint b)
        {
            if (b >= 4500000) return 0;
            if (b >= 3600000) return 1;
            if (b >= 1800000) return 2;
            if (b >= 950000) return 3;
            if (b >= 760000) return 4;
            if (b >= 450000) return 5;
            if (b >= 360000) return 6;
            if (b >= 220000) return 7;
            if (b >= 180000) return 8;
            if (b >= 110000) return 9;
            return 10;
        }

        internal static byte[] BuildConfigFrame(byte function, byte rw, byte[] data16)
        {
            // Layout: bytes 0-1 are the header, byte 2 the function, byte 3 the read/write flag,
            // bytes 4-19 up to 16 data bytes (zero-filled if shorter), and bytes 20-21 the tail.
            var f = new byte[22];
            f[0] = Header0;
            f[1] = Header1;
            f[2] = function;
            f[3] = rw;
            if (data16 != null && data16.Length > 0)
                Array.Copy(data16, 0, f, 4, Math.Min(16, data16.Length));
            f[20] = Tail0;
            f[21] = Tail1;
            return f;
        }

        /// <summary>读序列号（功能码 0x41）。</summary>
        internal static byte[] BuildReadSerialRequest()
        {
            return BuildConfigFrame(0x41, RwRead, new byte[16]);
        }

        internal static byte[] BuildReadDeviceInfoRequest()
        {
            return BuildConfigFrame(0x40, RwRead, new byte[16]);
        }

        /// <summary>
        /// 设置 CAN 通道波特率（仲裁+数据域共用一个配置字）。
        /// </summary>
        internal static byte[] BuildSetCanParams(byte canChannel, byte nomDatNibblePair)
        {
            var d = new byte[16];
            d[0] = canChannel; // CH：0/1/2
            d[1] = 0x00;
            d[2] = nomDatNibblePair;
            d[3] = 0x01;
            return BuildConfigFrame(0x42, RwWrite, d);
        }

        /// <summary>系统控制（功能码 0x44），参数 01 00 01。</summary>
        internal static byte[] BuildSystemControlSaveAndEnableCan0()
        {
            var d = new byte[16];
            d[0] = 0x01;
            d[1] = 0x00;
            d[2] = 0x01;
            d[3] = 0x00;
            return BuildConfigFrame(0x44, RwWrite, d);
        }

        /// <summary>从缓冲区截出一个 22B 完整配置帧；对齐头 I; 尾 E.。</summary>
        internal static bool TryFindConfigResponse(List<byte> buf, out byte[] frame22)
        {
            frame22 = null;
            // Finds the first offset whose header and tail bytes match; the bytes in between are
            // not checked.
            for (int i = 0; i + 22 <= buf.Count; i++)
            {
                if (buf[i] == Header0 && buf[i + 1] == Header1
                    && buf[i + 20] == Tail0 && buf[i + 21] == Tail1)
                {
                    frame22 = buf.GetRange(i, 22).ToArray();
                    // Removes the frame and everything before it, so unmatched bytes ahead of a
                    // reply are dropped as well.
                    buf.RemoveRange(0, i + 22);
                    return true;
                }
            }

            // When nothing matches, a buffer over 4096 bytes is cut to its last 2048; for example,
            // a 5000-byte buffer loses its first 2952 bytes.
            if (buf.Count > 4096)
                buf.RemoveRange(0, buf.Count - 2048);
            return false;
        }

        /// <summary>从应答帧中取 ASCII 载荷（遇 0 结束，跳过不可打印字符）。</summary>
        internal static string ExtractAsciiPayload(byte[] frame22, int payloadOffset, int maxLen)
        {
            if (frame22 == null || frame22.Length < 20)
                return null;
            // Reads at most 16 - payloadOffset bytes starting at frame byte 4 + payloadOffset,
            // stops at the first zero and skips non-printable bytes; a blank result is returned as
            // null.
            int n = Math.Min(maxLen, 16 - payloadOffset);
            if (n <= 0)
                return null;
            var sb = new StringBuilder();
            for (int j = 0; j < n; j++)
            {
                byte c = frame22[4 + payloadOffset + j];
                if (c == 0)
                    break;
                if (c >= 0x20 && c < 0x7F)
                    sb.Append((char)c);
            }

            string s = sb.ToString().Trim();
            return s.Length == 0 ? null : s;
        }

        /// <summary>
        /// CAN FD 数据帧：0x5A + 长度 + 标志 + 4 字节 ID + 数据 + 0xA5。
        /// </summary>
        internal static byte[] BuildCanFdDataFrame(byte canChannel, uint canId29WithFdFlag, byte dlc, byte[] dataField,
            int dataLen)
        {
            // The frame holds 7 header bytes, the data and one end byte; DLC 15 gives 64 data
            // bytes and 72 in total.
            int nBytes = GetDataByteCountForDlc(dlc);
            int total = 7 + nBytes + 1;
            var f = new byte[total];
            f[0] = CanDataStart;
            byte chLow = (byte)(canChannel & 7);
            // Byte 1 holds channel bit 0 in its top bit and the byte count, not the DLC, in its
            // low 7 bits; channel 0 with 64 bytes gives 0x40.
            f[1] = (byte)(((chLow & 1) << 7) | (nBytes & 0x7F));
            // Byte 2 puts channel bits 1-2 at bits 3-4, plus the extended and CAN FD flags;
            // channel 0 gives 0x05.
            f[2] = (byte)((((chLow >> 1) & 3) << 3)
                | 0x04 /*ext*/
                | 0x00 /*rtr*/
                | 0x01 /*CAN FD*/);
            // The ID is cut to 29 bits and written big-endian in bytes 3-6; only bits 24-28 reach
            // byte 3, whose top bit is forced on, so 0x123 gives 80 00 01 23.
            uint idv = (canId29WithFdFlag & 0x1FFFFFFF) | 0x80000000u;
            f[3] = (byte)(0x80 | ((idv >> 24) & 0x3F));
            f[4] = (byte)((idv >> 16) & 0xFF);
            f[5] = (byte)((idv >> 8) & 0xFF);
            f[6] = (byte)(idv & 0xFF);
            // Data shorter than the frame leaves trailing zeros; longer data is cut to the size
            // the DLC gives.
            if (dataField != null && dataLen > 0)
                Array.Copy(dataField, 0, f, 7, Math.Min(nBytes, dataLen));
            f[total - 1] = CanDataEnd;
            return f;
        }

        /// <summary>
        /// 从 <paramref name="buf" /> 前缀尝试消费一个 CAN 数据帧；
        /// 遇心跳等私有长度可跳过对应字节数。
        /// </summary>
        internal static bool TryExtractCanOrDropHeartbeat(List<byte> buf, out uint canId, out List<byte[]> data64)
        {
            canId = 0;
            data64 = new List<byte[]>();

            for (;;)
            {
                // Drops leading bytes until a start byte, so noise before a frame is discarded.
                while (buf.Count > 0 && buf[0] != CanDataStart)
                    buf.RemoveAt(0);

                // 跳过心跳帧
                while (buf.Count >= 2 && buf[0] == CanDataStart)
                {
                    // A start byte followed by 0xFF drops 17 bytes, and one followed by 0xFE drops
                    // 32, once that many bytes are buffered; otherwise parsing continues as a data
                    // frame.
                    if (buf[1] == 0xFF && buf.Count >= 17)
                        buf.RemoveRange(0, 17);
                    else if (buf[1] == 0xFE && buf.Count >= 32)
                        buf.RemoveRange(0, 32);
                    else
                        break;
                }

                if (buf.Count < 2)
                    break;

                // The length comes from the low 7 bits of byte 1 through the DLC table, so 0x40
                // gives 64 data bytes and a 72-byte frame.
                byte dlc = (byte)(buf[1] & 0x7F);
                int nbytes = GetDataByteCountForDlc(dlc);
                int total = 7 + nbytes + 1;

                if (buf.Count < total)
                    break;

                // A missing end byte marks a false start; one byte is dropped and the scan
                // resumes.
                if (buf[total - 1] != CanDataEnd)
                {
                    buf.RemoveAt(0);
                    continue;
                }

                uint id = ((uint)buf[3] << 24) | ((uint)buf[4] << 16) | ((uint)buf[5] << 8) | buf[6];
                // The top three bits are masked off, which removes the flag bit the builder sets.
                canId = id & 0x1FFFFFFF;

                var payload = new byte[64];
                buf.CopyTo(7, payload, 0, Math.Min(nbytes, 64));
                data64.Add(payload);
                buf.RemoveRange(0, total);
                // At most one frame is consumed per call, so data64 holds zero or one entry.
                break;
            }

            return data64.Count > 0;
        }
    }
}
