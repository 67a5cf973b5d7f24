/*
 * Integer encoding choices: signed or unsigned, 16 or 32 bits.
 */
using System;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 整型数据类型
    /// </summary>
    public enum IntegerTypeEnum:int
    {
        Int16 = 0,
        UInt16 = 1,
        Int32 = 2,
        UInt32 = 3,
    }
}
