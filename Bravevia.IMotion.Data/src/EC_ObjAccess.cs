/*
 * Six single-bit flags, three for reading (ATYPE_Rpre, ATYPE_Rsafe, ATYPE_Rop) and three for
 * writing, combined with bitwise OR; for example, 0x07 sets all three read bits.
 */
using System;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 对象访问属性（按位组合）
    /// </summary>
    [Flags]
    public enum EC_ObjAccess : ushort
    {
        ATYPE_Rpre = 0x01,
        ATYPE_Rsafe = 0x02,
        ATYPE_Rop = 0x04,
        ATYPE_Wpre = 0x08,
        ATYPE_Wsafe = 0x10,
        ATYPE_Wop = 0x20,
    }
}
