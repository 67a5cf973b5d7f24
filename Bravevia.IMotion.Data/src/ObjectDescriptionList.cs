using System.Runtime.InteropServices;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// The packed total of all the fields, 48132 bytes, comes from the arrays' SizeConst; resizing any
    /// array changes it. No fixed Size: Mono cannot pass a struct of that managed size as an argument.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ObjectDescriptionList
    {
        /// <summary>
        /// Holds the index capacity of the table, 1024, not a slave number.
        /// </summary>
        public ushort Slave; //1024 index 大小
        /// <summary>
        /// Only the first Entries slots of each array are filled, and it never exceeds 1024.
        /// </summary>
        public ushort Entries; //对象数量
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)] public ushort[] Index;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)] public ushort[] DataType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)] public ObjectCode[] ObjectCode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)] public byte[] MaxSub;
        /// <summary>
        /// Each slot lines up with the same slot of Index, DataType, ObjectCode and MaxSub.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024, ArraySubType = UnmanagedType.Struct)] public NameStruct[] Name;
    }
}
