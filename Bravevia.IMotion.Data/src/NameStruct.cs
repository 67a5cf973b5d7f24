using System.Runtime.InteropServices;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 对象名称：41字节定长ASCII（40字符加结尾0），与 ObjectDescriptionList 的 Size 相符
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 41, Pack = 1)]
    public struct NameStruct
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 41)] public byte[] Name;
    }
}
