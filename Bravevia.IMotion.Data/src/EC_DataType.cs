/*
 * Names the object-dictionary data type codes as ushort values. EC_Utils switches on them to
 * decode values, and integer types wrap to their own width.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 对象字典数据类型（CANopen/EtherCAT 数据类型索引）
    /// </summary>
    public enum EC_DataType : ushort
    {
        BOOLEAN = 0x0001,
        INTEGER8 = 0x0002,
        INTEGER16 = 0x0003,
        INTEGER32 = 0x0004,
        UNSIGNED8 = 0x0005,
        UNSIGNED16 = 0x0006,
        UNSIGNED32 = 0x0007,
        REAL32 = 0x0008,
        VISIBLE_STRING = 0x0009,
        OCTET_STRING = 0x000A,
        INTEGER64 = 0x0015,
        UNSIGNED64 = 0x001B,
    }
}
