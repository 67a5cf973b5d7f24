/*
 * Exposes one axis's notch filter frequency, width and depth as integer properties. Each property
 * is backed by a drive parameter that is looked up on every access from AxisNo and an index pair
 * fixed at construction. Setters write only changed values and then raise PropertyChanged, and
 * Notify re-raises all three.
 */
using System.ComponentModel;
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 陷波滤波器设置
    /// </summary>
    public class WaveFilterSetting : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 轴号
        /// </summary>
        public byte AxisNo { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// 陷波滤波频率
        /// </summary>
        public int Frequency
        {
            // Each read fetches the parameter again and narrows its long value to int, so nothing
            // is cached here.
            get => (int)FrequencyParam.GetLongValue();
            set
            {
                // Comparing with the current parameter value skips redundant writes and change
                // events.
                if (Frequency == value) return;

                ((IParameter)FrequencyParam).EEPValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Frequency)));
            }
        }

        /// <summary>
        /// Holds the config's (Assortment, No) pair. It is set once in the constructor and,
        /// together with AxisNo, selects the parameter.
        /// </summary>
        private (int, int) freqIndex;
        /// <summary>
        /// Because the lookup repeats on every access, changing AxisNo redirects the property to
        /// that axis's parameter.
        /// </summary>
        public Parameter FrequencyParam => AppService.ParameterTarget.GetParameter(AxisNo, freqIndex.Item1, freqIndex.Item2);

        /// <summary>
        /// 陷波宽度
        /// </summary>
        public int Width
        {
            get => (int)WidthParam.GetLongValue();
            set
            {
                if (Width == value) return;

                ((IParameter)WidthParam).EEPValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Width)));
            }
        }

        private (int, int) widthIndex;
        public Parameter WidthParam => AppService.ParameterTarget.GetParameter(AxisNo, widthIndex.Item1, widthIndex.Item2);

        /// <summary>
        /// 陷波深度
        /// </summary>
        public int Depth
        {
            get => (int)DepthParam.GetLongValue();
            set
            {
                if (Depth == value) return;

                ((IParameter)DepthParam).EEPValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Depth)));
            }
        }

        private (int, int) depthIndex;
        public Parameter DepthParam => AppService.ParameterTarget.GetParameter(AxisNo, depthIndex.Item1, depthIndex.Item2);

        /// <summary>
        /// Only Assortment and No are kept from each config object.
        /// </summary>
        public WaveFilterSetting(WaveFilterSettingConfig freq, WaveFilterSettingConfig width, WaveFilterSettingConfig depth)
        {
            this.freqIndex = (freq.Assortment, freq.No);
            this.widthIndex = (width.Assortment, width.No);
            this.depthIndex = (depth.Assortment, depth.No);
        }

        /// <summary>
        /// Raises events for all three values at once so that bound views read them again, for
        /// example after AxisNo or the parameters change.
        /// </summary>
        public void Notify()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Frequency)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Width)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Depth)));
        }
    }
}
