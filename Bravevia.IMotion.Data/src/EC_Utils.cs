using System;
using System.Globalization;
using System.Text;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 按对象字典数据类型转换参数值
    /// </summary>
    public static class EC_Utils
    {
        /// <summary>
        /// Converts a value (raw little-endian bytes, a number or its text) to the CLR type of
        /// dataType; integers wrap to the type's width, so 0xFFFFFFFF read as INTEGER32 gives -1.
        /// Null stays null, and a value that fits no rule is returned as it is. The result is
        /// dynamic so that callers may cast it to another numeric type.
        /// </summary>
        public static dynamic GetValue(EC_DataType dataType, object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case byte[] bytes:
                    return GetValue(dataType, bytes, bytes.Length);
                case string text when dataType == EC_DataType.VISIBLE_STRING:
                    return text;
                case string text when dataType == EC_DataType.REAL32:
                    return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : value;
                case string text:
                    return long.TryParse(text, out var l) ? FromInteger(dataType, l)
                        : ulong.TryParse(text, out var ul) ? FromInteger(dataType, unchecked((long)ul)) : value;
                case IConvertible _ when dataType == EC_DataType.REAL32:
                    return Convert.ToSingle(value);
                case float _:
                case double _:
                case decimal _:
                    return FromInteger(dataType, Convert.ToInt64(value));
                case ulong u:
                    return FromInteger(dataType, unchecked((long)u));
                case IConvertible c when c.GetTypeCode() >= TypeCode.Boolean && c.GetTypeCode() <= TypeCode.Int64:
                    return FromInteger(dataType, Convert.ToInt64(value));
                default:
                    return value;
            }
        }

        /// <summary>
        /// True for the signed and unsigned integer types.
        /// </summary>
        public static bool IsInteger(this EC_DataType dataType)
        {
            switch (dataType)
            {
                case EC_DataType.INTEGER8:
                case EC_DataType.INTEGER16:
                case EC_DataType.INTEGER32:
                case EC_DataType.INTEGER64:
                case EC_DataType.UNSIGNED8:
                case EC_DataType.UNSIGNED16:
                case EC_DataType.UNSIGNED32:
                case EC_DataType.UNSIGNED64:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Decodes the first length bytes (little-endian); missing high bytes count as 0.
        /// </summary>
        public static dynamic GetValue(EC_DataType dataType, byte[] bytes, int length)
        {
            if (bytes == null)
            {
                return null;
            }
            length = Math.Min(length, bytes.Length);
            if (dataType == EC_DataType.VISIBLE_STRING)
            {
                return Encoding.ASCII.GetString(bytes, 0, length).TrimEnd('\0');
            }
            if (dataType == EC_DataType.OCTET_STRING)
            {
                var copy = new byte[length];
                Array.Copy(bytes, copy, length);
                return copy;
            }
            var buffer = new byte[8];
            Array.Copy(bytes, buffer, Math.Min(length, 8));
            if (dataType == EC_DataType.REAL32)
            {
                return BitConverter.ToSingle(buffer, 0);
            }
            return FromInteger(dataType, BitConverter.ToInt64(buffer, 0));
        }

        private static object FromInteger(EC_DataType dataType, long value)
        {
            unchecked
            {
                switch (dataType)
                {
                    case EC_DataType.BOOLEAN: return value != 0;
                    case EC_DataType.INTEGER8: return (sbyte)value;
                    case EC_DataType.INTEGER16: return (short)value;
                    case EC_DataType.INTEGER32: return (int)value;
                    case EC_DataType.UNSIGNED8: return (byte)value;
                    case EC_DataType.UNSIGNED16: return (ushort)value;
                    case EC_DataType.UNSIGNED32: return (uint)value;
                    case EC_DataType.INTEGER64: return value;
                    case EC_DataType.UNSIGNED64: return (ulong)value;
                    default: return (int)value;
                }
            }
        }
    }
}
