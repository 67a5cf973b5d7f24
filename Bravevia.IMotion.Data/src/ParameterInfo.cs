/*
 * Mutable record for one parameter access. The RAM, EEP and default values and both limits are
 * typed as object, so each can hold whatever value type the caller supplies.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 一次参数读写的请求与结果：地址由轴、索引、子索引给出，读到的值与状态写回本对象
    /// </summary>
    public class ParameterInfo
    {
        public byte Axis { get; set; }

        public int Index { get; set; }

        public int SubIndex { get; set; }

        /// <summary>
        /// Starts at 4 unless the caller sets another length.
        /// </summary>
        public int DataLength { get; set; } = 4;

        public object RAMValue { get; set; }

        public object EEPValue { get; set; }

        public object DEFValue { get; set; }

        public object MaxValue { get; set; }

        public object MinValue { get; set; }

        public ushort Attribute { get; set; }

        /// <summary>
        /// 读写状态：应答的错误字节（有符号），0为成功，见 CommunicationStatus
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 调用方附带的数据
        /// </summary>
        public object Tag { get; set; }
    }
}
