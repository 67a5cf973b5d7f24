/*
 * Describes one capture channel as a bus address and a data-bit count. Sequential layout with Pack
 * 1 and Size 5 fits the four-byte address and one-byte bit count with no padding for native
 * marshalling.
 */
using System.Runtime.InteropServices;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 采集通道：内部总线地址与数据位数（同 WaveDS）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 5, Pack = 1)]
    public class WaveAddress
    {
        public uint Address;

        public byte DataBit;

        public WaveAddress() { }

        public WaveAddress(uint address, byte dataBit)
        {
            Address = address;
            DataBit = dataBit;
        }
    }
}
