/*
 * Describes one logical channel and gives it value equality by comparing the pipe-joined text of
 * its five fields.
 */
using System;

namespace Bravevia.IMotion.Data
{
    public class WaveItem
    {
        /// <summary>
        /// 通道地址
        /// </summary>
        public UInt32 Address { get; set; }
        /// <summary>
        /// 通道内数据类型
        /// </summary>
        public byte DataBits { get; set; }
        /// <summary>
        /// 逻辑通道在组合通道中的起始位置
        /// </summary>
        public int Position { get; set; }
        /// <summary>
        /// 逻辑通道的长度
        /// </summary>
        public int Length { get; set; }
        /// <summary>
        /// 逻辑通道是否带符号（取数据时是否使用符号扩展）
        /// </summary>
        public bool Signed { get; set; }

        public WaveAddress WaveAddress
        {
            // Builds a new WaveAddress on each read from only Address and DataBits, so items
            // differing in Position, Length or Signed share it.
            get => new WaveAddress(Address, DataBits);
        }

        public WaveItem() { }
        #region Override
        public override string ToString()
        {
            // For example, Address 5, DataBits 16, Position 0, Length 8 and Signed true give
            // "5|16|0|8|True"; Equals and GetHashCode both rely on this text.
            return (Address.ToString() + "|" + DataBits.ToString() + "|" + Position.ToString() + "|" + Length.ToString()) + "|" + Signed.ToString();
        }
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return (obj is WaveItem) && (ToString() == obj.ToString());
        }
        public static bool operator ==(WaveItem item1, WaveItem item2)
        {
            // Object.Equals returns true when both are null, false when only one is, and otherwise
            // calls the instance Equals.
            return Object.Equals(item1, item2);
        }
        public static bool operator !=(WaveItem item1, WaveItem item2)
        {
            return !Object.Equals(item1, item2);
        }
        #endregion
    }
}
