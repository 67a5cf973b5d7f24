/*
 * Extension methods that turn strings into typed values and return a caller default or a success
 * flag instead of throwing on unparsable text. Convert<T> calls TryConvert<T>. That method
 * compares T against a fixed list of types, calls the matching per-type method, and boxes through
 * object to return the result as T. Any other enum type goes to TryConvertEnum, and other types
 * fail. The integer parsers try plain decimal with the current culture first, then retry as
 * hexadecimal after removing a 0x prefix or a trailing h. Boolean parsing accepts words and falls
 * back to integers.
 */
using System;
using System.Globalization;

namespace Bravevia.IMotion.Lib
{
    /// <summary>
    ///     类型转换辅助
    /// </summary>
    public static class ConvertHelper
    {
        /// <summary>
        ///     转换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="content"></param>
        /// <returns></returns>
        public static T Convert<T>(this string content) where T : IComparable
        {
            // default(T) is the fallback, so an unconvertible string gives 0, false,
            // DateTime.MinValue, or null for string.
            return Convert<T>(content, default(T));
        }

        /// <summary>
        ///     转换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="content"></param>
        /// <param name="default"></param>
        /// <returns></returns>
        public static T Convert<T>(this string content, T @default) where T : IComparable
        {
            // A failed conversion returns the given default rather than any partly parsed value.
            return TryConvert(content, out T result)
                ? result
                : @default;
        }

        /// <summary>
        ///     尝试转换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="content"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryConvert<T>(this string content, out T value) where T : IComparable
        {
            // Strings pass through unchanged, null included, and always report success.
            if (typeof(T) == typeof(string))
            {
                // The cast goes through object because T cannot be converted to string directly;
                // at run time T is string, so this is an identity cast.
                value = (T) (object) content;
                return true;
            }

            if (typeof(T) == typeof(long))
            {
                bool flag = TryConvertInt64(content, out long result);
                // The boxed long unboxes as T only because T is exactly long in this branch; each
                // branch below follows the same pattern for its own type.
                value = flag ? (T) (object) result : default(T);
                return flag;
            }

            if (typeof(T) == typeof(ulong))
            {
                bool flag = TryConvertUInt64(content, out ulong result);
                value = flag ? (T) (object) result : default(T);
                return flag;
            }

            if (typeof(T) == typeof(int))
            {
                bool flag = TryConvertInt32(content, out int result);
                value = flag ? (T) (object) result : default(T);
                return flag;
            }

            if (typeof(T) == typeof(uint))
            {
                bool flag = TryConvertUInt32(content, out uint result);
                value = flag ? (T) (object) result : default(T);
                return flag;
            }

            if (typeof(T) == typeof(short))
            {
                bool flag = TryConvertInt16(content, out short result);
                value = flag ? (T) (object) result : default(T);
                return flag;
            }

            if (typeof(T) == typeof(ushort))
            {
                bool flag = TryConvertUInt16(content, out ushort result);
                value = flag ? (T) (object) result : default(T);
                return flag;
            }

            if (typeof(T) == typeof(byte))
            {
                bool flag = TryConvertByte(content, out byte result);
                value = flag ? (T) (object) result : default(T);
                return flag;
            }

            if (typeof(T) == typeof(sbyte))
            {
                bool flag = TryConvertSByte(content, out sbyte result);
                value = flag ? (T) (object) result : default(T);
                return flag;
            }

            if (typeof(T) == typeof(double))
            {
                bool flag = TryConvertDouble(content, out double result);
                value = flag ? (T) (object) result : default(T);
                return flag;
            }

            if (typeof(T) == typeof(float))
            {
                bool flag = TryConvertFloat(content, out float result);
                value = flag ? (T) (object) result : default(T);
                return flag;
            }

            if (typeof(T) == typeof(bool))
            {
                bool flag = TryConvertBoolean(content, out bool result);
                value = flag ? (T) (object) result : default(T);
                return flag;
            }

            if (typeof(T) == typeof(DateTime))
            {
                bool flag = TryConvertDateTime(content, out DateTime result);
                value = flag ? (T) (object) result : default(T);
                return flag;
            }

            // Enums are parsed by name or numeric text, ignoring case; enum text that fails falls
            // through to the default-and-false result below.
            if (typeof(T).IsEnum && TryConvertEnum(content, out T enumResult))
            {
                value = enumResult;
                return true;
            }

            // Types not listed, such as decimal or Guid, always fail.
            value = default(T);
            return false;
        }

        /// <summary>
        ///     尝试转换
        /// </summary>
        /// <param name="content"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryConvertInt64(this string content, out long result)
        {
            // content must not be null, because ToLower is called on it before either parse.
            content = content.ToLower();
            // Decimal is tried first, so "10" is ten, not sixteen; only text that fails as decimal
            // is retried as hex. Example: "0x1F" is lowercased, 0x is removed, and it parses as
            // 31; "FFh" becomes "ffh", the h is trimmed, and it parses as 255.
            return long.TryParse(content, out result) ||
                   long.TryParse(content.TrimEnd('h').Replace("0x", string.Empty),
                       NumberStyles.HexNumber, null, out result);
        }

        /// <summary>
        ///     尝试转换
        /// </summary>
        /// <param name="content"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryConvertUInt64(this string content, out ulong result)
        {
            content = content.ToLower();
            // Same decimal-then-hex order as the long parser, limited to the ulong range.
            return ulong.TryParse(content, out result) ||
                   ulong.TryParse(content.TrimEnd('h').Replace("0x", string.Empty),
                       NumberStyles.HexNumber, null, out result);
        }

        /// <summary>
        ///     尝试转换
        /// </summary>
        /// <param name="content"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryConvertInt32(this string content, out int result)
        {
            content = content.ToLower();
            // HexNumber reads the bits as two's complement, so hex text with the top bit set comes
            // out negative: "ffffffff" gives -1.
            return int.TryParse(content, out result) ||
                   int.TryParse(content.TrimEnd('h').Replace("0x", string.Empty),
                       NumberStyles.HexNumber, null, out result);
        }

        /// <summary>
        ///     尝试转换
        /// </summary>
        /// <param name="content"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryConvertUInt32(this string content, out uint result)
        {
            content = content.ToLower();
            return uint.TryParse(content, out result) ||
                   uint.TryParse(content.TrimEnd('h').Replace("0x", string.Empty),
                       NumberStyles.HexNumber, null, out result);
        }

        /// <summary>
        ///     尝试转换
        /// </summary>
        /// <param name="content"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryConvertInt16(this string content, out short result)
        {
            content = content.ToLower();
            return short.TryParse(content, out result) ||
                   short.TryParse(content.TrimEnd('h').Replace("0x", string.Empty),
                       NumberStyles.HexNumber, null, out result);
        }

        /// <summary>
        ///     尝试转换
        /// </summary>
        /// <param name="content"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryConvertUInt16(this string content, out ushort result)
        {
            content = content.ToLower();
            return ushort.TryParse(content, out result) ||
                   ushort.TryParse(content.TrimEnd('h').Replace("0x", string.Empty),
                       NumberStyles.HexNumber, null, out result);
        }

        /// <summary>
        ///     尝试转换
        /// </summary>
        /// <param name="content"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryConvertByte(this string content, out byte result)
        {
            content = content.ToLower();
            // Example: "100" is over 255 and fails as decimal, then parses as hex 0x100, which is
            // 256, so the conversion fails as well.
            return byte.TryParse(content, out result) ||
                   byte.TryParse(content.TrimEnd('h').Replace("0x", string.Empty),
                       NumberStyles.HexNumber, null, out result);
        }

        /// <summary>
        ///     尝试转换
        /// </summary>
        /// <param name="content"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryConvertSByte(this string content, out sbyte result)
        {
            content = content.ToLower();
            // Hex text is read as two's complement here too: "80h" gives -128.
            return sbyte.TryParse(content, out result) ||
                   sbyte.TryParse(content.TrimEnd('h').Replace("0x", string.Empty),
                       NumberStyles.HexNumber, null, out result);
        }

        /// <summary>
        ///     尝试转换
        /// </summary>
        /// <param name="content"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryConvertDouble(this string content, out double result)
        {
            // Parses with the current culture, so the decimal separator depends on the thread
            // culture; no hex fallback is tried.
            content = content.ToLower();
            return double.TryParse(content, out result);
        }

        /// <summary>
        ///     尝试转换
        /// </summary>
        /// <param name="content"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryConvertFloat(this string content, out float result)
        {
            content = content.ToLower();
            return float.TryParse(content, out result);
        }

        /// <summary>
        ///     尝试转换
        /// </summary>
        /// <param name="content"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryConvertBoolean(this string content, out bool result)
        {
            // Words are matched after lowercasing, so TRUE and Yes count, while other words go on
            // to the integer attempt.
            content = content.ToLower();
            if (content == "true" || content == "yes")
            {
                result = true;
                return true;
            }

            if (content == "false" || content == "no")
            {
                result = false;
                return true;
            }

            // Numeric text uses the integer parser, hex included: "1" and "0x10" are true, while
            // "0" and "-1" are false, because only positive values count as true.
            if (TryConvertInt32(content, out int value))
            {
                result = value > 0;
                return true;
            }

            result = false;
            return false;
        }

        /// <summary>
        ///     尝试转换
        /// </summary>
        /// <param name="content"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryConvertDateTime(this string content, out DateTime result)
        {
            // Uses the current culture and skips ToLower, so null yields false instead of
            // throwing.
            return DateTime.TryParse(content, out result);
        }

        /// <summary>
        ///     尝试转换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="content"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryConvertEnum<T>(this string content, out T result)
        {
            try
            {
                // Null or empty text fails without calling Enum.Parse.
                if (!string.IsNullOrEmpty(content))
                {
                    // With ignoreCase set, "red" matches Red. Numeric text such as "5" also
                    // parses, even when no member has that value.
                    result = (T) (object) Enum.Parse(typeof(T), content, true);
                    return true;
                }

                result = default(T);
                return false;
            }
            catch (Exception)
            {
                // Enum.Parse throws for unknown names and for a non-enum T; the catch turns that
                // into a false result.
                result = default(T);
                return false;
            }
        }
    }
}
