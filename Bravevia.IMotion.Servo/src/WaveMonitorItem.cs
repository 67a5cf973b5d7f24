/*
 * Represents a waveform monitor entry bound to an axis number, whose display name joins the item
 * name with the axis name. It can be built empty or copied from a WaveConfigItem.
 */
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 波形添加项
    /// </summary>
    public class WaveMonitorItem : BaseWaveMonitorItem
    {
        /// <summary>
        /// 轴编号
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private byte axis;
        public byte Axis
        {
            get
            {
                return axis;
            }
            set
            {
                if (axis == value)
                    return;
                axis = value;
                // CompleteName includes the axis name, so it is refreshed too.
                PopPropertyChanged(nameof(CompleteName));
                PopPropertyChanged(nameof(Axis));
            }
        }

        public override string CompleteName
        {
            get => $"{Name}（{Axis.GetAxisName()}）";
        }

        public WaveMonitorItem() { }

        // 从波形配置项进行转化的构造函数
        public WaveMonitorItem(WaveConfigItem waveConfigItem)
        {
            // Values are copied through the property setters, so the Axis setter also notifies
            // CompleteName.
            Axis = waveConfigItem.Axis;
            Name = waveConfigItem.Name;
            Classification = waveConfigItem.Classification;
            PickRate = waveConfigItem.PickRate;
            PickWaveItem = waveConfigItem.PickWaveItem;
            TriggerAddress = waveConfigItem.TriggerAddress;
        }
    }
}
