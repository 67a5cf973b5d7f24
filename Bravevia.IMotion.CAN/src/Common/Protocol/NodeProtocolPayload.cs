/*
 * Builds and parses the 64-byte data fields of the node protocol. Most fields start with a
 * one-byte body length, followed by the body and zero padding. BuildBufferWithLengthPrefix
 * produces that layout, and TryGetPayloadAfterLength reads it back. The other builders encode
 * specific commands: node assignment, three kinds of baud change, firmware chunks, parameter reads
 * and writes, motion and waveform bodies, and production numbers. Some return a full 64-byte
 * field, while others return only a body without the length prefix. Multi-byte numbers are written
 * little-endian whatever the host's byte order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Bravevia.IMotion.CAN.Common.Protocol
{
    public static class NodeProtocolPayload
    {
        /// <summary>
        /// Every full field built here is exactly this long, so at most 63 body bytes fit after the
        /// length byte.
        /// </summary>
        public const int DataFieldLength = 64;

        /// <summary>0x01AB 写生产编号指令的正文长度。</summary>
        public const int DriverWriteNumberStep1BodyBytes = 31;

        /// <summary>
        /// The model text sits at offset 7 of the 0x01AB body, and 7 + 24 gives the 31-byte body.
        /// </summary>
        public const int DriverWriteNumberModelAsciiBytes = 24;

        /// <summary>0x01AC 读驱动器型号应答正文的最短长度。</summary>
        public const int DriverReadModelPayloadMinBytes = 6;

        /// <summary>单帧读写参数的最大项数。</summary>
        public const int MaxParamsPerFrame = 10;

        /// <summary>0x01B2 子帧正文头长度：当前包序号（2 字节）+ 总包数（2 字节）。</summary>
        public const int FirmwareUpgradeHeaderBytes = 4;

        /// <summary>分配节点请求：[0]=2，[1]=设备 ID，[2]=0。</summary>
        public static byte[] BuildAssignNodeRequest(byte deviceId)
        {
            // Written directly into a 64-byte field rather than through
            // BuildBufferWithLengthPrefix; every byte after index 2 stays zero.
            var buf = new byte[DataFieldLength];
            buf[0] = 0x02;
            buf[1] = deviceId;
            buf[2] = 0x00;
            return buf;
        }

        /// <summary>CAN 仲裁段标称码率 → Case 1 编码。</summary>
        public static byte EncodeModifyNodeBaudNominalArbitrationCode(uint baudBps)
        {
            // Only 500 kbit/s and 1 Mbit/s have Case 1 arbitration codes; any other rate throws.
            if (baudBps == 500000)
            {
                return 0x00;
            }

            if (baudBps == 1000000)
            {
                return 0x01;
            }

            throw new ArgumentOutOfRangeException(
                "baudBps",
                baudBps,
                Localization.Ican.T("ICAN.Protocol.Payload.Err.Case1ArbBaud"));
        }

        /// <summary>CAN-FD 数据段码率 → Case 1 编码；仅 1M/2M/4M/5M。</summary>
        public static byte EncodeModifyNodeBaudNominalDataPhaseCode(uint baudBps)
        {
            // Each code equals the rate in Mbit/s; 3 Mbit/s or any other value throws.
            if (baudBps == 1000000)
            {
                return 0x01;
            }

            if (baudBps == 2000000)
            {
                return 0x02;
            }

            if (baudBps == 4000000)
            {
                return 0x04;
            }

            if (baudBps == 5000000)
            {
                return 0x05;
            }

            throw new ArgumentOutOfRangeException(
                "baudBps",
                baudBps,
                Localization.Ican.T("ICAN.Protocol.Payload.Err.Case1DataBaud"));
        }

        /// <summary>
        /// Case 0：正文仅 1 字节 Case 0。
        /// </summary>
        public static byte[] BuildModifyNodeBaudCase0DataField()
        {
            // Produces length byte 1 followed by a single 0.
            return BuildBufferWithLengthPrefix(new byte[] { 0 });
        }

        /// <summary>
        /// Case 1：正文为 Case 1 + 仲裁段编码 + 数据段编码。
        /// </summary>
        public static byte[] BuildModifyNodeBaudCase1DataField(byte arbitrationEncoded, byte dataPhaseEncoded)
        {
            // For example, 1 Mbit/s arbitration and 2 Mbit/s data give length 3 and the body 01 01
            // 02.
            return BuildBufferWithLengthPrefix(new byte[] { 0x01, arbitrationEncoded, dataPhaseEncoded });
        }

        /// <summary>
        /// Case 2：正文为 Case 2 + p1101～p1104（各 2 字节小端）+ p1105～p1108（各 1 字节），共 13 字节。
        /// </summary>
        public static byte[] BuildModifyNodeBaudCase2DataField(
            ushort p1101,
            ushort p1102,
            ushort p1103,
            ushort p1104,
            byte p1105,
            byte p1106,
            byte p1107,
            byte p1108)
        {
            // A fixed 13 bytes: the case byte, four 2-byte registers and four 1-byte registers.
            var body = new byte[13];
            body[0] = 0x02;
            // Low byte first, so p1101 = 0x0102 is written as 02 01.
            body[1] = (byte)(p1101 & 0xFF);
            body[2] = (byte)((p1101 >> 8) & 0xFF);
            body[3] = (byte)(p1102 & 0xFF);
            body[4] = (byte)((p1102 >> 8) & 0xFF);
            body[5] = (byte)(p1103 & 0xFF);
            body[6] = (byte)((p1103 >> 8) & 0xFF);
            body[7] = (byte)(p1104 & 0xFF);
            body[8] = (byte)((p1104 >> 8) & 0xFF);
            body[9] = p1105;
            body[10] = p1106;
            body[11] = p1107;
            body[12] = p1108;
            return BuildBufferWithLengthPrefix(body);
        }

        /// <summary>
        /// 0x01B2 升级子包：<c>[长度][当前包序号 LE(2)][总包数 LE(2)][数据…]</c>，长度不含自身。
        /// </summary>
        /// <param name="currentPackageIndex">当前包序号。</param>
        /// <param name="totalPackages">总包数。</param>
        /// <param name="firmwareChunk">该子帧数据；1 + 4 + 此长度 须 ≤64。</param>
        public static byte[] BuildFirmwareUpgradeDataField(ushort currentPackageIndex, ushort totalPackages, byte[] firmwareChunk)
        {
            if (firmwareChunk == null)
            {
                throw new ArgumentNullException("firmwareChunk");
            }

            // The length counts the 4 header bytes plus the chunk, so a chunk can be at most 59
            // bytes: 4 + 59 = 63, plus the length byte makes 64. The 64-byte check is the one that
            // limits this.
            int lenField = FirmwareUpgradeHeaderBytes + firmwareChunk.Length;
            if (lenField > 255 || 1 + lenField > DataFieldLength)
            {
                throw new ArgumentException(Localization.Ican.T("ICAN.Protocol.Payload.Err.FirmwareChunkTooLong"), "firmwareChunk");
            }

            // Built by hand rather than through BuildBufferWithLengthPrefix, with the package
            // header placed directly after the length byte.
            var data = new byte[DataFieldLength];
            // Both counters are written low byte first, so package 3 of 10 with a 10-byte chunk
            // starts 0E 03 00 0A 00.
            data[0] = (byte)lenField;
            data[1] = (byte)(currentPackageIndex & 0xFF);
            data[2] = (byte)((currentPackageIndex >> 8) & 0xFF);
            data[3] = (byte)(totalPackages & 0xFF);
            data[4] = (byte)((totalPackages >> 8) & 0xFF);
            if (firmwareChunk.Length > 0)
            {
                Buffer.BlockCopy(firmwareChunk, 0, data, 5, firmwareChunk.Length);
            }

            return data;
        }

        /// <summary>
        /// 首字节为正文长度；取其后的正文。长度超出数据区时返回 false。
        /// </summary>
        public static bool TryGetPayloadAfterLength(byte[] dataField, out byte[] payload)
        {
            payload = null;
            if (dataField == null || dataField.Length < 1)
            {
                return false;
            }

            int len = dataField[0];
            // Accepted whenever 1 + len fits, so a 64-byte field allows len up to 63; bytes after
            // the body are ignored.
            if (len < 0 || 1 + len > dataField.Length)
            {
                return false;
            }

            // Returns a new array, so a length of zero yields an empty array rather than null.
            payload = new byte[len];
            if (len > 0)
            {
                Array.Copy(dataField, 1, payload, 0, len);
            }

            return true;
        }

        /// <summary>
        /// 单字节长度 = 正文长度；总长度 <see cref="DataFieldLength"/>，剩余默认 0。
        /// 若正文为 null 则视为空。
        /// </summary>
        public static byte[] BuildBufferWithLengthPrefix(byte[] body)
        {
            // Always a fresh 64-byte array, with every byte after the body left at zero.
            var buf = new byte[DataFieldLength];
            if (body == null)
            {
                body = new byte[0];
            }

            // The body can be at most 63 bytes; longer input throws rather than being cut.
            if (body.Length > 255 || 1 + body.Length > DataFieldLength)
            {
                throw new ArgumentException(Localization.Ican.T("ICAN.Protocol.Payload.Err.BodyTooLong"), "body");
            }

            buf[0] = (byte)body.Length;
            if (body.Length > 0)
            {
                Array.Copy(body, 0, buf, 1, body.Length);
            }

            return buf;
        }

        /// <summary>
        /// 读参数请求：每项 Index、SubIndex 各 1 字节，单帧最多 <see cref="MaxParamsPerFrame"/> 项。
        /// </summary>
        public static byte[] BuildReadParamRequest(IEnumerable<DataInfo> items)
        {
            using (var ms = new MemoryStream())
            {
                int n = 0;
                // Writes Index then SubIndex for each item in enumeration order; the limit is
                // checked after writing, so the 11th item throws and 10 items make a 20-byte body.
                foreach (var it in items)
                {
                    ms.WriteByte(it.Index);
                    ms.WriteByte(it.SubIndex);
                    n++;
                    if (n > MaxParamsPerFrame)
                    {
                        throw new ArgumentException(Localization.Ican.F("ICAN.Protocol.Payload.Err.MaxParamsPerFrameFmt", new object[] { MaxParamsPerFrame }), "items");
                    }
                }

                var body = ms.ToArray();
                return BuildBufferWithLengthPrefix(body);
            }
        }

        public static byte[] BuildWriteParamRequest(IEnumerable<DataInfo> items)
        {
            using (var ms = new MemoryStream())
            {
                int n = 0;
                foreach (var it in items)
                {
                    // A null value counts as empty and is sent as four zero bytes.
                    var src = it.BufValue ?? new byte[0];
                    if (src.Length > 4)
                    {
                        throw new ArgumentException(Localization.Ican.T("ICAN.Protocol.Payload.Err.ParamValueMax4Bytes"), "items");
                    }

                    ms.WriteByte(it.Index);
                    ms.WriteByte(it.SubIndex);
                    // Each value takes a fixed 4-byte slot, filled from the left and zero-padded,
                    // so {0x34, 0x12} becomes 34 12 00 00.
                    var word = new byte[4];
                    Array.Copy(src, word, Math.Min(4, src.Length));
                    ms.Write(word, 0, 4);
                    // Six bytes per item, so ten items give a 60-byte body, within the 63-byte
                    // limit.
                    n++;
                    if (n > MaxParamsPerFrame)
                    {
                        throw new ArgumentException(Localization.Ican.F("ICAN.Protocol.Payload.Err.MaxParamsPerFrameFmt", new object[] { MaxParamsPerFrame }), "items");
                    }
                }

                var body = ms.ToArray();
                return BuildBufferWithLengthPrefix(body);
            }
        }

        public static byte[] BuildBodyInt32LittleEndian(int value)
        {
            // GetBytes uses host byte order, so the bytes are reversed on big-endian hosts; 1
            // becomes 01 00 00 00, with no length prefix.
            var b = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(b);
            }

            return b;
        }

        /// <summary>
        /// 正文为连续小端 int32 拼接；每组 4 B，总长受单帧正文上限限制。
        /// </summary>
        public static byte[] BuildBodyInt32LittleEndianSequence(IReadOnlyList<int> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            if (values.Count == 0)
            {
                throw new ArgumentException(Localization.Ican.T("ICAN.Protocol.Payload.Err.NeedOneInt32"), "values");
            }

            // Checked as a long before allocating; at most 15 values fit, because 15 × 4 = 60 is
            // within 63 and 16 × 4 = 64 is not.
            long packedLen = (long)values.Count * 4;
            if (packedLen > 255 || 1 + packedLen > NodeProtocolPayload.DataFieldLength)
            {
                throw new ArgumentException(Localization.Ican.T("ICAN.Protocol.Payload.Err.TooManyInt32"), "values");
            }

            // The result is the bare body, without a length byte.
            var body = new byte[values.Count * 4];
            for (int i = 0; i < values.Count; i++)
            {
                var b = BitConverter.GetBytes(values[i]);
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(b);
                }

                Buffer.BlockCopy(b, 0, body, i * 4, 4);
            }

            return body;
        }

        /// <summary>0x0113 正文：step、enable、控制模式低字节。</summary>
        public static byte[] BuildBodyOtherModeControl(byte step, byte enable, ushort controlMode)
        {
            // Only the low byte of controlMode is sent, so 0x0203 becomes 03.
            return new[] { step, enable, (byte)(controlMode & 0xFF) };
        }

        /// <summary>0x0113 查询进度：正文仅 step=2。</summary>
        public static byte[] BuildBodyOtherModeControlQueryProgress()
        {
            return new byte[] { 2 };
        }

        /// <summary>
        /// 首字节 enable 后接若干小端 int32。
        /// </summary>
        public static byte[] BuildBodyEnableByteThenInt32LittleEndianSequence(byte enable, IReadOnlyList<int> int32Values)
        {
            if (int32Values == null)
            {
                throw new ArgumentNullException("int32Values");
            }

            // The count includes the enable byte: 15 values make 61 bytes and fit, 16 do not, and
            // an empty list gives a 1-byte body.
            long total = 1L + (long)int32Values.Count * 4;
            if (total > 255 || 1 + total > NodeProtocolPayload.DataFieldLength)
            {
                throw new ArgumentException(Localization.Ican.T("ICAN.Protocol.Payload.Err.TooManyInt32"), "int32Values");
            }

            var body = new byte[1 + int32Values.Count * 4];
            body[0] = enable;
            for (int i = 0; i < int32Values.Count; i++)
            {
                var part = BitConverter.GetBytes(int32Values[i]);
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(part);
                }

                Buffer.BlockCopy(part, 0, body, 1 + i * 4, 4);
            }

            return body;
        }

        /// <summary>示波控制正文：仅 1 字节 operation。</summary>
        public static byte[] BuildWaveformControlPayload(byte operation)
        {
            return new[] { operation };
        }

        /// <summary>
        /// 0x01A6 正文：<c>action</c> + <c>cycle</c> + N×（4 B 地址 + 1 B 长度）。
        /// </summary>
        /// <param name="action">控制动作。</param>
        /// <param name="cycle">采集方式。</param>
        /// <param name="addresses">待采集参数地址（小端序由本方法写入）。</param>
        /// <param name="dataLengths">与 addresses 一一对应的参数长度（单位字节）。</param>
        public static byte[] BuildWaveform01A6Payload(byte action, byte cycle, uint[] addresses, byte[] dataLengths)
        {
            if (addresses == null)
            {
                throw new ArgumentNullException("addresses");
            }

            if (dataLengths == null)
            {
                throw new ArgumentNullException("dataLengths");
            }

            if (addresses.Length != dataLengths.Length)
            {
                throw new ArgumentException(Localization.Ican.T("ICAN.Protocol.Payload.Err.AddrLenMismatch"), "dataLengths");
            }

            if (addresses.Length == 0)
            {
                throw new ArgumentException(Localization.Ican.T("ICAN.Protocol.Payload.Err.NeedWaveItem"), "addresses");
            }

            // Two header bytes plus five per item; the frame limit allows at most 12 items (2 + 60
            // = 62), which is far below the 255 limit.
            long bodyLen = 2L + (long)addresses.Length * 5L;
            if (bodyLen > 255L)
            {
                throw new ArgumentException(Localization.Ican.T("ICAN.Protocol.Payload.Err.WaveOver255"), "addresses");
            }

            if (1L + bodyLen > (long)NodeProtocolPayload.DataFieldLength)
            {
                throw new ArgumentException(Localization.Ican.T("ICAN.Protocol.Payload.Err.WaveOverFrame"), "addresses");
            }

            // The body is exactly this long, with no padding and no length byte.
            var body = new byte[(int)bodyLen];
            body[0] = action;
            body[1] = cycle;
            int p = 2;
            for (int i = 0; i < addresses.Length; i++)
            {
                // Each address is written low byte first and followed by its length byte, so
                // 0x12345678 with length 4 gives 78 56 34 12 04.
                var ab = BitConverter.GetBytes(addresses[i]);
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(ab);
                }

                Buffer.BlockCopy(ab, 0, body, p, 4);
                p += 4;
                body[p++] = dataLengths[i];
            }

            return body;
        }

        /// <summary>
        /// 0x01A7 正文，格式与 <see cref="BuildWaveform01A6Payload(byte, byte, uint[], byte[])"/> 相同。
        /// </summary>
        /// <param name="action">控制动作。</param>
        /// <param name="cycle">采集方式。</param>
        /// <param name="addresses">目标地址列表。</param>
        /// <param name="dataLengths">与 addresses 一一对应。</param>
        public static byte[] BuildWaveformCapturePayload(byte action, byte cycle, uint[] addresses, byte[] dataLengths)
        {
            return BuildWaveform01A6Payload(action, cycle, addresses, dataLengths);
        }

        /// <summary>0x01A6 单项采集正文。</summary>
        public static byte[] BuildWaveform01A6Payload(byte action, byte cycle, uint address1, byte dataLength1)
        {
            return BuildWaveform01A6Payload(action, cycle, new[] { address1 }, new[] { dataLength1 });
        }

        /// <summary>
        /// 0x01A8 触发条件：缓冲区最多取 63 B；整帧固定 64 B：[0]=长度，其后为该缓冲区内容。
        /// </summary>
        public static byte[] BuildWaveformSetTriggerRequest(byte[] triggerCondition)
        {
            // Null is treated as empty, and input longer than 63 bytes is cut to 63 rather than
            // rejected.
            int src = triggerCondition != null ? triggerCondition.Length : 0;
            int maxBody = NodeProtocolPayload.DataFieldLength - 1;
            int copyLen = src <= maxBody ? src : maxBody;
            var body = new byte[copyLen];
            if (copyLen > 0)
            {
                Buffer.BlockCopy(triggerCondition, 0, body, 0, copyLen);
            }

            return BuildBufferWithLengthPrefix(body);
        }

        /// <summary>
        /// 0x02A7 示波数据响应：<paramref name="payloadAfterLength"/> 为长度字节之后的全部正文（不含长度自身）。
        /// 长度为 0 时 <paramref name="payloadAfterLength"/> 为空数组。
        /// </summary>
        public static bool TryGetWaveform02A7PayloadBytes(byte[] data64, out byte[] payloadAfterLength)
        {
            payloadAfterLength = null;
            // On a parse failure the output stays null, which callers can tell apart from the
            // empty array of a zero-length reply.
            if (!TryGetPayloadAfterLength(data64, out var pl))
            {
                return false;
            }

            if (pl.Length == 0)
            {
                payloadAfterLength = new byte[0];
                return true;
            }

            payloadAfterLength = new byte[pl.Length];
            Buffer.BlockCopy(pl, 0, payloadAfterLength, 0, pl.Length);
            return true;
        }

        /// <summary>
        /// 0x01AB 正文：<c>0x01</c> + 月 + 年后两位 + 生产顺序（LE）+ 编号（LE）+ 型号 ASCII 定长 24 字节（不足 0x30 右填充）。
        /// 正文长度为 <see cref="DriverWriteNumberStep1BodyBytes"/>。
        /// </summary>
        public static byte[] BuildDriverWriteNumberStep1Body(byte month, byte year, ushort productionOrder, ushort serialNumber, string modelAscii)
        {
            // The month must be 1 to 12 and the year 0 to 99; out-of-range values throw before
            // anything is built.
            if (month < 1 || month > 12)
            {
                throw new ArgumentOutOfRangeException("month", Localization.Ican.T("ICAN.Protocol.Payload.Err.MonthRange"));
            }

            if (year > 99)
            {
                throw new ArgumentOutOfRangeException("year", Localization.Ican.T("ICAN.Protocol.Payload.Err.YearRange"));
            }

            var body = new byte[DriverWriteNumberStep1BodyBytes];
            body[0] = 0x01;
            body[1] = month;
            body[2] = year;
            // Production order and serial number are little-endian, so 0x0102 becomes 02 01.
            body[3] = (byte)(productionOrder & 0xFF);
            body[4] = (byte)((productionOrder >> 8) & 0xFF);
            body[5] = (byte)(serialNumber & 0xFF);
            body[6] = (byte)((serialNumber >> 8) & 0xFF);
            var ascii = System.Text.Encoding.ASCII;
            // Encoding.ASCII turns characters outside ASCII into '?', and a null model becomes an
            // empty string; the length is checked after encoding.
            var modelBytes = ascii.GetBytes(modelAscii ?? string.Empty);
            if (modelBytes.Length > DriverWriteNumberModelAsciiBytes)
            {
                throw new ArgumentException(Localization.Ican.F("ICAN.Protocol.Payload.Err.ModelAsciiLenFmt", new object[] { DriverWriteNumberModelAsciiBytes }), "modelAscii");
            }

            int mlen = modelBytes.Length;
            if (mlen > 0)
            {
                Buffer.BlockCopy(modelBytes, 0, body, 7, mlen);
            }

            // Unused model bytes are filled with 0x30, so "AB" is followed by 22 bytes of 0x30,
            // and an empty model fills all 24.
            for (int i = mlen; i < DriverWriteNumberModelAsciiBytes; i++)
            {
                body[7 + i] = 0x30;
            }

            // Returns the 31-byte body without a length prefix.
            return body;
        }
    }
}
