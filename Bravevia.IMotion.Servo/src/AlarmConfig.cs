/*
 * Loads the alarm and warning descriptions, and the parameter location of the alarm history, from
 * a drive's configuration DataSet, then answers lookups by alarm type and code. Extract fills the
 * three properties from the Alarm, Warning and History tables. GetAlarmInfo searches whichever
 * array matches the type, so it returns null until Extract has run.
 */
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

using Bravevia.IMotion.Config;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 告警代码配置
    /// </summary>
    public class AlarmConfig : AbstractBaseConfig
    {
        #region 属性

        /// <summary>
        /// 告警关联的信息(客户使用)
        /// </summary>
        public AlarmInfo[] AlarmInfos { get; private set; }

        /// <summary>
        /// 预警关联的信息(客户使用)
        /// </summary>
        public AlarmInfo[] WarningInfos { get; private set; }

        /// <summary>
        /// 历史告警
        /// </summary>
        public HistoryInfo History { get; private set; }

        #endregion

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="model"></param>
        public AlarmConfig(DriveConfigItem model) : base(model, "AlarmMessage")
        {

        }

        /// <summary>
        /// 根据类型和告警码取得对应的告警信息
        /// </summary>
        /// <param name="alarmType"></param>
        /// <param name="alarmCode"></param>
        /// <returns></returns>
        public AlarmInfo GetAlarmInfo(AlarmType alarmType, int alarmCode)
        {
            // Picks the array for the requested kind; any AlarmType other than Alarm or Warning
            // gives null without searching.
            switch (alarmType)
            {
                case AlarmType.Alarm:
                    // The null-conditional gives null when Extract has not yet filled the array.
                    // If several rows share a code, the first in table order wins, and an unknown
                    // code also gives null.
                    return this.AlarmInfos?.FirstOrDefault(p => p.Code == alarmCode);
                case AlarmType.Warning:
                    return this.WarningInfos?.FirstOrDefault(p => p.Code == alarmCode);
                default:
                    return null; ;
            }
        }

        /// <summary>
        /// Looks up each table by name, and each must exist because none of the Init methods checks
        /// for null. History must also have at least one row.
        /// </summary>
        public override void Extract(DataSet dataSet)
        {
            this.AlarmInfos = InitAlarm(dataSet.Tables["Alarm"]);
            this.WarningInfos = InitWarning(dataSet.Tables["Warning"]);
            this.History = InitHistory(dataSet.Tables["History"]);
        }

        /// <summary>
        /// 告警
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        private AlarmInfo[] InitAlarm(DataTable dataTable)
        {
            // Each row becomes one Alarm entry in table order, and rows with duplicate codes are
            // kept.
            return dataTable.Select().Select(row => new AlarmInfo
            {
                Type = AlarmType.Alarm,
                Code = DataTableHelper.GetFieldContent<int>(row, "Code"),
                Mark = DataTableHelper.GetFieldContent<string>(row, "Mark"),
                MaskCode = DataTableHelper.GetFieldContent<int>(row, "MaskCode"),
                Name = DataTableHelper.GetFieldContent<string>(row, "Name"),
                Reason = DataTableHelper.GetFieldContent<string>(row, "Reason"),
                Solution = DataTableHelper.GetFieldContent<string>(row, "Solution"),
            }).ToArray();
        }

        /// <summary>
        /// 预警
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        private AlarmInfo[] InitWarning(DataTable dataTable)
        {
            // Maps rows the same way as InitAlarm but never reads MaskCode, so every warning keeps
            // MaskCode 0, which Mask.CreateInstance later copies.
            return dataTable.Select().Select(row => new AlarmInfo
            {
                Type = AlarmType.Warning,
                Code = DataTableHelper.GetFieldContent<int>(row, "Code"),
                Mark = DataTableHelper.GetFieldContent<string>(row, "Mark"),
                Name = DataTableHelper.GetFieldContent<string>(row, "Name"),
                Reason = DataTableHelper.GetFieldContent<string>(row, "Reason"),
                Solution = DataTableHelper.GetFieldContent<string>(row, "Solution"),
            }).ToArray();
        }

        /// <summary>
        /// 历史告警
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        private HistoryInfo InitHistory(DataTable dataTable)
        {
            // Only the first row is used; any further rows are ignored.
            var firstRow = dataTable.Rows[0];

            // Index subIndex
            var groups = new Regex(@"Pr(\d*).(\d*)").Match(DataTableHelper.GetFieldContent<string>(firstRow, "Position")).Groups;
            // The Position text goes through the pattern above: for "Pr2.07" group 1 is "2" and
            // group 2 is "07", giving Index 2 and SubIndex 7. The dot matches any character. If
            // the text does not match, both groups are empty and int.Parse throws a
            // FormatException.
            return new HistoryInfo(
                int.Parse(groups[1].Value),
                int.Parse(groups[2].Value),
                DataTableHelper.GetFieldContent<int>(firstRow, "Capacity"),
                DataTableHelper.GetFieldContent<int>(firstRow, "Group")
                );
        }

        /// <summary>
        /// Immutable record of where the alarm history sits in the parameter table and how many
        /// entries it holds; the constructor fixes every value.
        /// </summary>
        public class HistoryInfo
        {
            /// <summary>
            /// 对应参数索引
            /// </summary>
            public int Index { get; }

            /// <summary>
            /// 对应参数子索引
            /// </summary>
            public int SubIndex { get; }

            /// <summary>
            /// 历史告警容量(个)
            /// </summary>
            public int Capacity { get; }

            /// <summary>
            /// 分组(组)
            /// </summary>
            /// <remarks>
            /// 忽视该属性不处理
            /// </remarks>
            public int Group { get; }

            public HistoryInfo(int index, int subIndex, int capacity, int group)
            {
                this.Index = index;
                this.SubIndex = subIndex;
                this.Capacity = capacity;
                this.Group = group;
            }
        }
    }
}
