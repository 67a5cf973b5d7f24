/*
 * Formats and parses parameter values as decimal or hex text for a width clamped to 1–4 bytes. A
 * row with Sign 0 counts as unsigned; a null row counts as signed.
 */
using System;
using System.Globalization;

namespace Bravevia.IMotion.CAN.Parameter
{
    internal static class ParameterCatalogValueFormat
    {
        public static bool IsUnsigned(ParameterCatalogRow row)
        {
            return row != null && row.Sign == 0;
        }

        /// <summary>
        /// 将原始位序列按参数宽度截断为无符号值。
        /// </summary>
        public static ulong ToUnsignedBits(long storedBits, byte dataLength)
        {
            // A dataLength of 0 becomes 1 and 8 becomes 4. With len 2 the mask is 0xFFFF, so
            // storedBits -1 yields 65535.
            int len = Math.Max(1, Math.Min(4, (int)dataLength));
            ulong mask = (1UL << (len * 8)) - 1UL;
            return unchecked((ulong)storedBits) & mask;
        }

        public static string FormatNumeric(long? value, byte dataLength, bool hex, ParameterCatalogRow row)
        {
            if (!value.HasValue)
            {
                return string.Empty;
            }

            bool unsigned = IsUnsigned(row);
            int len = Math.Max(1, Math.Min(4, (int)dataLength));
            if (hex)
            {
                ulong mask = (1UL << (len * 8)) - 1UL;
                // Both branches give the same masked bits, zero-padded to len*2 digits: value -2
                // with len 2 gives "0xFFFE".
                ulong u = unsigned
                    ? ToUnsignedBits(value.Value, dataLength)
                    : unchecked((ulong)(value.Value & (long)mask));
                return "0x" + u.ToString("X" + (len * 2).ToString(), CultureInfo.InvariantCulture);
            }

            if (unsigned)
            {
                return ToUnsignedBits(value.Value, dataLength).ToString(CultureInfo.InvariantCulture);
            }

            // Signed decimal prints the raw value with no masking or width check.
            return value.Value.ToString(CultureInfo.InvariantCulture);
        }

        public static bool TryParseNumeric(string text, byte dataLength, bool hex, ParameterCatalogRow row, out long value)
        {
            return TryParseNumeric(text, dataLength, hex, IsUnsigned(row), out value);
        }

        /// <summary>
        /// 解析编辑框数值文本。
        /// </summary>
        public static bool TryParseNumeric(string text, byte dataLength, bool hex, bool unsigned, out long value)
        {
            // Value stays 0 whenever false is returned; empty or null text fails.
            value = 0;
            text = (text ?? string.Empty).Trim();
            if (text.Length == 0)
            {
                return false;
            }

            byte len = (byte)Math.Max(1, Math.Min(4, (int)dataLength));
            ulong mask = ((1UL << (len * 8)) - 1UL);
            if (hex)
            {
                // The prefix is optional and stripped because the AllowHexSpecifier style accepts
                // neither a prefix nor a sign.
                if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    text = text.Substring(2);
                }

                ulong unsignedValue;
                if (!ulong.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out unsignedValue))
                {
                    return false;
                }

                // Extra high digits are dropped rather than rejected: "0x12345" with len 2 gives
                // 0x2345. Text over 16 hex digits fails in TryParse.
                unsignedValue &= mask;
                if (unsigned)
                {
                    value = unchecked((long)unsignedValue);
                    return true;
                }

                // Signed hex is sign-extended from the top bit of the width: len 1 "FF" gives -1,
                // and len 3 "800000" sets bit 23, is filled to 0xFF800000, and gives -8388608.
                if (len == 1)
                {
                    value = unchecked((sbyte)(byte)unsignedValue);
                }
                else if (len == 2)
                {
                    value = unchecked((short)(ushort)unsignedValue);
                }
                else if (len == 3)
                {
                    uint u = (uint)(unsignedValue & 0xFFFFFFUL);
                    if ((u & 0x800000U) != 0)
                    {
                        u |= 0xFF000000U;
                    }

                    value = unchecked((int)u);
                }
                else
                {
                    // Width 4 reinterprets the 32 bits as int, so "FFFFFFFF" gives -1.
                    value = unchecked((int)(uint)unsignedValue);
                }

                return true;
            }

            if (unsigned)
            {
                ulong unsignedValue;
                if (!ulong.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out unsignedValue))
                {
                    return false;
                }

                // Unsigned decimal rejects out-of-range input instead of masking it: len 1 "256"
                // fails. Negative text already fails in the ulong parse.
                if (unsignedValue > mask)
                {
                    return false;
                }

                value = unchecked((long)unsignedValue);
                return true;
            }

            // Signed decimal is not checked against the width: len 1 accepts "1000".
            if (!long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }

            return true;
        }
    }
}
