/*
 * Holds physical and logical port states as 32-bit masks. Each getter tests one bit and returns
 * false for an index outside 0 to 31; for example, Physical 0x05 is true at indexes 0 and 2.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 端口状态：每位一个引脚（物理）或一个功能（逻辑）
    /// </summary>
    public class PortInfo
    {
        public uint Physical { get; set; }

        public uint Logical { get; set; }


        public bool GetPhysicalValue(int index) => index >= 0 && index < 32 && (Physical >> index & 1) != 0;

        public bool GetLogicalValue(int index) => index >= 0 && index < 32 && (Logical >> index & 1) != 0;
    }
}
