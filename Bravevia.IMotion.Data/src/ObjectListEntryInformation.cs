/*
 * Describes up to 256 object entries as parallel fixed-size arrays, where the same position in
 * every array belongs to the same entry and Entries holds the object count.
 */
using System.Runtime.InteropServices;

namespace Bravevia.IMotion.Data
{
    public struct ObjectListEntryInformation
    {
        public ushort Entries; // 对象数量
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public byte[] ValueInfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public EC_DataType[] DataType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public ushort[] BitLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public EC_ObjAccess[] ObjAccess;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256, ArraySubType = UnmanagedType.Struct)] public NameStruct[] Name;
        /// <summary>
        /// Values holds object references, so its elements are not fixed-size data like the other
        /// arrays.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public object[] Values;
    }
}
