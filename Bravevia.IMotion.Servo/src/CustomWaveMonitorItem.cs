/*
 * Represents a waveform monitor entry defined by a raw address. The user edits a hex address
 * string and an integer type, and each setter writes the matching fields into one shared WaveItem.
 * That WaveItem is created lazily from the current address and type on first read, and
 * TriggerAddress is always read from its WaveAddress. Setters raise change notices for
 * PickWaveItem and TriggerAddress as well as their own property, since both derive from the edited
 * values.
 */
using System;
using System.Globalization;
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 自定义波形添加项
    /// </summary>
    public class CustomWaveMonitorItem : BaseWaveMonitorItem
    {
        /// <summary>
        /// 地址 十六进制
        /// </summary>
        private string addressHex;
        public string AddressHex
        {
            get
            {
                return addressHex;
            }
            set
            {
                if (string.Equals(addressHex, value, StringComparison.Ordinal))
                    return;
                addressHex = value;
                // The hex text must carry no 0x prefix; null or unparsable text yields address 0,
                // so "1A" gives 26.
                PickWaveItem.Address = uint.TryParse(addressHex, NumberStyles.AllowHexSpecifier, null, out var temp)
                    ? temp
                    : 0;
                PopPropertyChanged(nameof(PickWaveItem));
                PopPropertyChanged(nameof(TriggerAddress));
                PopPropertyChanged(nameof(AddressHex));
            }
        }

        /// <summary>
        /// 整数类型
        /// </summary>
        private IntegerTypeEnum integerType;
        public IntegerTypeEnum IntegerType
        {
            get
            {
                return integerType;
            }
            set
            {
                if (integerType == value)
                    return;
                integerType = value;
                PickWaveItem.DataBits = IntegerTypeEnumHelper.DataBits(value);
                // Length is set to the same bit count as DataBits.
                PickWaveItem.Length = (int)IntegerTypeEnumHelper.DataBits(value);
                PickWaveItem.Signed = IntegerTypeEnumHelper.Signed(value);
                PopPropertyChanged(nameof(PickWaveItem));
                PopPropertyChanged(nameof(TriggerAddress));
                PopPropertyChanged(nameof(IntegerType));
            }
        }

        /// <summary>
        /// 采集项
        /// </summary>
        private WaveItem pickWaveItem;
        public override WaveItem PickWaveItem
        {
            get
            {
                // Built on first read from the current address text and integer type, so values
                // set before then are kept.
                return pickWaveItem ?? (pickWaveItem = new WaveItem
                {
                    Address = uint.TryParse(addressHex, NumberStyles.AllowHexSpecifier, null, out var temp)
                        ? temp
                        : 0,
                    DataBits = IntegerTypeEnumHelper.DataBits(IntegerType),
                    Length = (int)IntegerTypeEnumHelper.DataBits(IntegerType),
                    Signed = IntegerTypeEnumHelper.Signed(IntegerType),
                });
            }
            set
            {
                if (pickWaveItem == value)
                    return;
                // A replacement item is not synced back into AddressHex or IntegerType.
                pickWaveItem = value;
                PopPropertyChanged(nameof(TriggerAddress));
                PopPropertyChanged(nameof(PickWaveItem));
            }
        }

        public override WaveAddress TriggerAddress
        {
            // 使用采集项的波形地址
            get => PickWaveItem.WaveAddress;
        }

        public CustomWaveMonitorItem() { }
    }
}
