/*
 * Computes MD5 digests as lowercase hex text, either from raw bytes or from integers flattened
 * into bytes first.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Bravevia.IMotion.Lib
{
    /// <summary>
    ///     通用工具
    /// </summary>
    public static class Util
    {
        /// <summary>
        ///     MD5摘要，32位小写十六进制
        /// </summary>
        public static string GetMD5(byte[] buffer)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Each of the 16 digest bytes becomes two hex digits, giving 32 characters.
                return string.Concat(md5.ComputeHash(buffer).Select(p => p.ToString("x2")));
            }
        }

        /// <summary>
        ///     MD5摘要，每个整数按小端4字节参与计算
        /// </summary>
        public static string GetMD5(int[] values)
        {
            // Each integer becomes four bytes in machine order, for example 1 becomes 01 00 00 00
            // on a little-endian host.
            return GetMD5(values.SelectMany(BitConverter.GetBytes).ToArray());
        }
    }
}
