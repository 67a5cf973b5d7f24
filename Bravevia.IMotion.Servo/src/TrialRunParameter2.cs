/*
 * Represents a trial-run parameter built from a TrialRunConfig item. It carries a serial number,
 * an external-change flag and a UI display flag. Each of these raises a change notification only
 * when its value actually changes.
 */
using System.Diagnostics;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    public class TrialRunParameter2 : Parameter
    {
        /// <summary>
        /// 序号
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int serialNumber;

        public int SerialNumber
        {
            get => serialNumber;
            set
            {
                if (serialNumber == value) return;
                serialNumber = value;
                RaisePropertyChanged(nameof(SerialNumber));
            }
        }

        public override ParameterType Type => ParameterType.TrialRun;

        /// <summary>
        /// 是否接受外界改动
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isExternal = true;

        /// <summary>
        /// Defaults to true, so a new instance accepts outside changes until this is cleared.
        /// </summary>
        public override bool IsExternal
        {
            get => isExternal;
            set
            {
                if (isExternal == value) return;
                isExternal = value;
                RaisePropertyChanged(nameof(IsExternal));
            }
        }

        /// <summary>
        /// 是否显示在UI上
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool displayed;

        public bool Displayed
        {
            get => displayed;
            set
            {
                if (displayed == value) return;
                displayed = value;
                RaisePropertyChanged(nameof(Displayed));
            }
        }

        public TrialRunParameter2()
        {
        }

        public TrialRunParameter2(TrialRunConfig.ConfigItem config)
        {
            // Every config-built entry is a four-byte INTEGER32 with single-element name,
            // description and unit arrays; EEPValue and DEFValue both start from config.DEFValue.
            SerialNumber = config.SerialNumber;
            PrIndex = config.PrIndex;
            PrSubIndex = config.PrSubIndex;
            DataType = EC_DataType.INTEGER32;
            DataLength = 4;
            Names = new[] {config.NameLocal};
            Descriptions = new[] {config.Description};
            Units = new[] {config.Unit};
            Min = config.MinValue;
            Max = config.MaxValue;
            EEPValue = config.DEFValue;
            DEFValue = config.DEFValue;
            Displayed = config.Displayed;
            // Tag keeps config.Name, while Names holds NameLocal.
            Tag = config.Name;
        }
    }
}
