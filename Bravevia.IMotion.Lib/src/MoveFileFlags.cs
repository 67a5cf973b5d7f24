using System;

namespace Bravevia.IMotion.Lib
{
    /// <summary>
    /// dwFlags of the Win32 MoveFileEx call in <see cref="NativeMethods"/>.
    /// </summary>
    [Flags]
    internal enum MoveFileFlags : uint
    {
        ReplaceExisting = 0x1,
        CopyAllowed = 0x2,
        DelayUntilReboot = 0x4,
        WriteThrough = 0x8,
    }
}
