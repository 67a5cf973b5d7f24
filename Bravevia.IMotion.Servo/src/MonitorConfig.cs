/*
 * Records which monitored quantities and which parameter categories a drive model shows, read from
 * two optional tables. When no valid quantity names are configured, every Type2 member stays
 * enabled.
 */
using System;
using System.Data;
using System.Linq;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 运行监控配置：本型号可监控的量与监控页显示的参数类别
    /// </summary>
    public class MonitorConfig : AbstractBaseConfig
    {
        /// <summary>
        /// 监控量
        /// </summary>
        public enum Type2
        {
            /// <summary>
            /// The Name column of the MonitorItem table must match these member names exactly.
            /// </summary>
            InstructionPulse,
            FeedbackPulse,
            LoadRate,
            RebirthLoadRate,
            SupplyVoltage,
            DriverTemperature,
            Speed,
            Torque,
            CommandPositionOffset,
            EncoderPositionOffset,
            Warnings,
            Alarms,
            InputValue1,
            InputValue2,
            ExternalGrating,
            EncoderLap,
            EncoderMultiTurn,
            EncoderStatus,
            MotorTemperature,
            CurrentAngle,
            SingleCircleData,
            SignState,
        }

        /// <summary>
        /// 可监控的量；未配置时为全部
        /// </summary>
        public Type2[] Items { get; private set; } = (Type2[])Enum.GetValues(typeof(Type2));

        /// <summary>
        /// 监控页显示的参数类别（PrIndex）
        /// </summary>
        public int[] PrIndexes { get; private set; }

        public MonitorConfig(DriveConfigItem model) : base(model, "Monitor") { }

        public override void Extract(DataSet dataSet)
        {
            // Enum.IsDefined on a string is case-sensitive, so names differing in case are
            // dropped, and null names become empty text and are dropped too. A missing table
            // leaves items null.
            var items = dataSet.Tables["MonitorItem"]?.Select()
                .Select(row => row.GetFieldContent<string>("Name"))
                .Where(p => Enum.IsDefined(typeof(Type2), p ?? string.Empty))
                .Select(p => (Type2)Enum.Parse(typeof(Type2), p)).ToArray();
            // Keeps the current Items, which is all members unless an earlier Extract changed it,
            // when the table is absent or yields no valid names.
            Items = items?.Length > 0 ? items : Items;
            // PrIndexes stays null when the MonitorParameter table is absent, so readers must
            // check for null.
            PrIndexes = dataSet.Tables["MonitorParameter"]?.Select().Select(row => row.GetFieldContent<int>("PrIndex")).ToArray();
        }
    }
}
