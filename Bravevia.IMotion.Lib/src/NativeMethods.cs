/*
 * Exposes the Windows kernel32 MoveFileEx function to managed code, for moving or renaming files
 * with flags.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace Bravevia.IMotion.Lib
{
    internal static class NativeMethods
    {
        private const string Kernel32 = "kernel32";
        /// <summary>
        /// SetLastError lets callers read the Win32 error code after a false return.
        /// </summary>
        [DllImport(Kernel32, SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool MoveFileEx([In] string lpExistingFileName, [In] string lpNewFileName, [In] MoveFileFlags dwFlags);
    }
}
