using System.Runtime.InteropServices;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 通道
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 5, Pack = 1)]
    public struct WaveDS
    {
        /// <summary>
        /// 地址（内部总线地址）
        /// </summary>
        public uint Address;

        /// <summary>
        /// 分配给变量的位数（对应数据类型）
        /// </summary>
        public byte DataBit;
    }
}
