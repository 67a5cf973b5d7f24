/*
 * Turns the gain tables of a drive model's data set into the lists used for gain tuning. These are
 * filter settings, per-axis estimate parameters, index pairs for related and friction-compensation
 * parameters, and gain values per rigidity level. Extract replaces every list. A missing table
 * leaves its list empty instead of failing.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 增益调整配置：陷波滤波器参数、估计参数、相关参数、摩擦补偿参数与各刚度的增益
    /// </summary>
    public class GainConfig : AbstractBaseConfig
    {
        public List<WaveFilterSettingConfig> WaveFilterConfigs { get; private set; } = new List<WaveFilterSettingConfig>();

        public List<GainEstimateParameter> GainEstimateParams { get; private set; } = new List<GainEstimateParameter>();

        /// <summary>
        /// Each pair holds a row's Assortment column as Index and its No column as SubIndex.
        /// </summary>
        public List<(int Index, int SubIndex)> RelatedParams { get; private set; } = new List<(int Index, int SubIndex)>();

        public List<(int Index, int SubIndex)> RubCompensateParams { get; private set; } = new List<(int Index, int SubIndex)>();

        public List<GainFrequencyParam> GainFrequencyParams { get; private set; } = new List<GainFrequencyParam>();

        public GainConfig(DriveConfigItem model) : base(model, "Gain") { }

        public override void Extract(DataSet dataSet)
        {
            // Columns are read by name through GetFieldContent, so the conversion rules for blank
            // cells are decided there.
            WaveFilterConfigs = Rows(dataSet, "WaveFilter").Select(row => new WaveFilterSettingConfig
            {
                ID = row.GetFieldContent<int>("ID"),
                FilterName = row.GetFieldContent<string>("FilterName"),
                Assortment = row.GetFieldContent<int>("Assortment"),
                No = row.GetFieldContent<int>("No"),
                LoadCharacter = row.GetFieldContent<string>("LoadCharacter"),
            }).ToList();
            // Without a drive model, a single axis is assumed.
            var axisNum = DriveModel?.ServoAxisNum ?? 1;
            // Each row is repeated once per axis. For example, 2 rows on a 3-axis model give 6
            // entries, row by row with axes 0, 1 and 2 inside each row.
            GainEstimateParams = Rows(dataSet, "GainEstimate").SelectMany(row => Enumerable.Range(0, axisNum).Select(axis => new GainEstimateParameter
            {
                Axis = (byte)axis,
                PrIndex = row.GetFieldContent<int>("Assortment"),
                PrSubIndex = row.GetFieldContent<int>("No"),
                Name = row.GetFieldContent<string>("Name"),
                LoadCharacter = row.GetFieldContent<string>("LoadCharacter"),
            })).ToList();
            // Related and friction-compensation tables share one reader, because both hold only
            // Assortment and No columns.
            RelatedParams = Indexes(dataSet, "GainRelated");
            RubCompensateParams = Indexes(dataSet, "RubCompensate");
            // One entry per rigidity level, with two sets of position gain, speed gain, integral
            // time and torque filter values.
            GainFrequencyParams = Rows(dataSet, "GainFrequency").Select(row => new GainFrequencyParam
            {
                Rigidity = row.GetFieldContent<int>("Rigidity"),
                PositionGain1 = row.GetFieldContent<int>("PositionGain1"),
                SpeedGain1 = row.GetFieldContent<int>("SpeedGain1"),
                SpeedIntegralTime = row.GetFieldContent<int>("SpeedIntegralTime"),
                TorqueFilter1 = row.GetFieldContent<int>("TorqueFilter1"),
                PositionGain2 = row.GetFieldContent<int>("PositionGain2"),
                SpeedGain2 = row.GetFieldContent<int>("SpeedGain2"),
                SpeedIntegralTime2 = row.GetFieldContent<int>("SpeedIntegralTime2"),
                TorqueFilter2 = row.GetFieldContent<int>("TorqueFilter2"),
            }).ToList();
        }

        /// <summary>
        /// Select() with no filter returns all rows. A missing table gives an empty sequence, so
        /// the callers need no null checks.
        /// </summary>
        private static IEnumerable<DataRow> Rows(DataSet dataSet, string name) => dataSet.Tables[name]?.Select() ?? new DataRow[0];

        private static List<(int Index, int SubIndex)> Indexes(DataSet dataSet, string name) =>
            Rows(dataSet, name).Select(row => (row.GetFieldContent<int>("Assortment"), row.GetFieldContent<int>("No"))).ToList();
    }
}
