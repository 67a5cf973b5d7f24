/*
 * Plain settable data for one wave entry of one axis, filled by WaveConfig.Extract from one table
 * row; PickRate starts at 1 when not set.
 */
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 一个可采集的波形项
    /// </summary>
    public class WaveConfigItem
    {
        public byte Axis { get; set; }

        public string Name { get; set; }

        public string Classification { get; set; }

        public decimal PickRate { get; set; } = 1;

        public WaveFuncEnum Func { get; set; }

        public WaveItem PickWaveItem { get; set; }

        public WaveAddress TriggerAddress { get; set; }
    }
}
