/*
 * Holds one waveform variable read from a client CSV head line as an IMonitorItem. Name, wave
 * address, pick rate, pick factor and classification are fixed at construction, and both offsets
 * are zero. Only Enabled can change, and it raises PropertyChanged when it does.
 */
using System.ComponentModel;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.CAN.Wave
{
    /// <summary>
    /// 客户端 CSV 波形变量项，实现 <see cref="IMonitorItem"/>。
    /// </summary>
    internal sealed class CsvWaveMonitorItem : IMonitorItem, INotifyPropertyChanged
    {
        private bool enabled = true;

        public CsvWaveMonitorItem(string name, uint waveAddress, decimal pickRate, decimal pickFactor, string classification)
        {
            Name = name ?? string.Empty;
            WaveAddress = waveAddress;
            // Zero or negative rates and factors become 1, so their product, which
            // ApplyContextsToChart uses as a scale factor, is always positive.
            PickRate = pickRate <= 0 ? 1M : pickRate;
            PickFactor = pickFactor <= 0 ? 1M : pickFactor;
            Classification = string.IsNullOrEmpty(classification) ? Name : classification;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }

        public uint WaveAddress { get; }

        public string CompleteName => Name;

        public string SimpleName => Name;

        public string Classification { get; }

        public decimal PickRate { get; }

        public decimal PickFactor { get; }

        public double Offset => 0;

        public double OffsetX => 0;

        public bool IsHorizontalAxisTop => false;

        public bool Enabled
        {
            get => enabled;
            set
            {
                // Assigning the current value raises no event.
                if (enabled == value)
                {
                    return;
                }
                enabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Enabled)));
            }
        }
    }
}
