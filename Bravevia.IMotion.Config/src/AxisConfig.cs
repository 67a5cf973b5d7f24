/*
 * Holds the axis configuration: axis items keyed by id, axis groups, and the modules each axis
 * supports, all in static dictionaries filled when the singleton is created. Extract reads the
 * "Model", "Group" and "Module" tables in that order, because the group and module steps resolve
 * axis ids against the model dictionary. It then links each axis to its fathers and sons. Lookups
 * by id create placeholder items for unknown ids instead of failing. GetChainAxisConfigItems turns
 * ids into ancestor chains for the data provider's inheritance merge.
 */
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Config
{
    /// <summary>
    /// One module entry of an axis, read from a row of the Module table. Its setters are internal,
    /// so only this assembly fills it.
    /// </summary>
    public struct AxisModuleConfigItem
    {
        public string Name { get; internal set; }
        public bool SupportNormal { get; internal set; }
        public bool SupportBoot { get; internal set; }
        public int Access { get; internal set; }
    }
    public class AxisGroupConfigItem : BaseConfigItem
    {
        public AxisConfigItem[] AxisConfigs { get; internal set; }

        /// <summary>
        /// Positions into AxisConfigs, stored as bytes: all positions, those of servo axes, and the
        /// rest. For example, axes [servo, stepper, servo] give All [0,1,2], Servo [0,2] and Other
        /// [1].
        /// </summary>
        public byte[] AllAxisIndex { get; internal set; }
        public int AllAxisCount { get; internal set; }

        public byte[] ServoAxisIndex { get; internal set; }
        public int ServoAxisCount { get; internal set; }

        public byte[] OtherAxisIndex { get; internal set; }
        public int OtherAxisCount { get; internal set; }

        public AxisGroupConfigItem(IEnumerable<AxisConfigItem> axisConfigs)
        {
            AxisConfigs = (axisConfigs ?? throw new ArgumentNullException(nameof(axisConfigs))).ToArray();

            AllAxisIndex = AxisConfigs.Select((p, i) => (p, i)).Select(p => (byte)p.i).ToArray();
            AllAxisCount = AllAxisIndex.Length;

            ServoAxisIndex = AxisConfigs.Select((p, i) => (p, i)).Where(p => p.p.IsServo).Select(p => (byte)p.i).ToArray();
            ServoAxisCount = ServoAxisIndex.Length;

            // Except keeps the order of AllAxisIndex.
            OtherAxisIndex = AllAxisIndex.Except(ServoAxisIndex).ToArray();
            OtherAxisCount = OtherAxisIndex.Length;
        }
        /// <summary>
        /// Wraps a single axis as a one-axis group.
        /// </summary>
        public AxisGroupConfigItem(AxisConfigItem axisConfig) : this(new AxisConfigItem[] { axisConfig }) { }
    }
    public sealed class AxisConfig : AbstractBaseConfig
    {
        public static readonly AxisConfig Instance;
        public static Dictionary<string, AxisConfigItem> ModelConfigs { get; internal set; } = new Dictionary<string, AxisConfigItem>();
        public static Dictionary<string, AxisGroupConfigItem> GroupConfigs { get; internal set; } = new Dictionary<string, AxisGroupConfigItem>();

        /// <summary>
        /// Creates the singleton and runs Analyse once per process. Any exception is logged with
        /// LogLevel.TotalAbort; if construction itself throws, Instance stays null.
        /// </summary>
        static AxisConfig()
        {
            try
            {
                Instance = new AxisConfig();
                Instance.Analyse();
            }
            catch (Exception ex) { LogHelper.Error("AxisConfig Constructor", ex.GetChainMessage(" => "), LogLevel.TotalAbort); }
        }
        private AxisConfig() : base(null, "Axis")
        {
        }
        /// <summary>
        /// Builds ancestor-first chains for comma-separated ids. For C, whose father is B, whose
        /// father is A: C is added, then B's chain [A, B] is inserted in front, giving [A, B, C].
        /// Empty and unknown ids are skipped, an axis whose FatherIds equals its own id stops
        /// there, and Distinct drops repeats reached through several fathers.
        /// </summary>
        public static List<AxisConfigItem> GetChainAxisConfigItems(params string[] axisIds)
        {
            List<AxisConfigItem> axisConfigs = new List<AxisConfigItem>();
            for (int i = 0; axisIds != null && i < axisIds.Length; ++i)
            {
                string[] ids = axisIds[i].Split(',');
                for (int j = 0; j < ids.Length; ++j)
                {
                    if (string.IsNullOrEmpty(ids[j]) == true) continue;
                    if (ModelConfigs.TryGetValue(ids[j], out AxisConfigItem axis) == false) continue;

                    axisConfigs.Add(axis);

                    if (string.IsNullOrEmpty(axis.FatherIds) == true) continue;
                    if (axis.Id == axis.FatherIds) continue;

                    axisConfigs.InsertRange(0, GetChainAxisConfigItems(axis.FatherIds?.Split(',')));
                }
            }
            return axisConfigs.Distinct().ToList();
        }
        public override void Extract(DataSet dataSet)
        {
            // InitModel must run first, because it replaces ModelConfigs and the group and module
            // steps look axes up in it.
            InitModel(dataSet.Tables["Model"]);
            InitGroup(dataSet.Tables["Group"]);
            InitModule(dataSet.Tables["Module"]);

            #region Construct son-father relation

            var configs = ModelConfigs.Values.ToList();
            // The list grows during the loop. A father id missing from ModelConfigs gets a
            // placeholder item appended, which has no FatherIds and so adds no further links.
            for (int i = 0; i < configs.Count; ++i)
            {
                string[] fatherList = configs[i].FatherIds?.Split(',');
                for (int j = 0; fatherList != null && j < fatherList.Length; ++j)
                {
                    if (ModelConfigs.TryGetValue(fatherList[j], out var father) == false)
                    {
                        configs.Add(ModelConfigs[fatherList[j]] = new AxisConfigItem() { Id = fatherList[j] });
                    }

                    configs[i].Fathers.Add(ModelConfigs[fatherList[j]]);
                    ModelConfigs[fatherList[j]].Sons.Add(configs[i]);
                }
            }

            #endregion
        }

        private void InitModel(DataTable dataTable)
        {
            // ToDictionary throws if an id is repeated.
            ModelConfigs = dataTable.Select().ToDictionary(p => p.GetFieldContent<string>("id"), p => new AxisConfigItem()
            {
                Id = p.GetFieldContent<string>("id"),
                FatherIds = p.GetFieldContent<string>("Father_Id"),
                Name = p.GetFieldContent<string>("Name"),
                Description = p.GetFieldContent<string>("Description"),
                IsServo = p.GetFieldContent<bool>("IsServo"),
            });
        }
        private void InitGroup(DataTable dataTable)
        {
            // Each AxisIds entry resolves to an axis through FindAxisConfigItem, so unknown ids
            // become placeholder axes.
            GroupConfigs = dataTable.Select().ToDictionary(p => p.GetFieldContent<string>("id"), p => new AxisGroupConfigItem(p.GetFieldContents<string>(',', "AxisIds").Select(q => FindAxisConfigItem(q)))
            {
                Id = p.GetFieldContent<string>("id"),
                Code = p.GetFieldContent<string>("code"),
                Description = p.GetFieldContent<string>("Description"),
            });
        }
        private void InitModule(DataTable dataTable)
        {
            // Groups module rows by axis_Id and appends them to that axis's Modules, creating the
            // axis if it is not yet known.
            var modules = dataTable.Select().GroupBy(p => p.GetFieldContent<string>("axis_Id"))
                .ToDictionary(p => p.Key, p => p.Select(q => new AxisModuleConfigItem()
                {
                    Name = q.GetFieldContent<string>("module"),
                    SupportNormal = q.GetFieldContent<bool>("SupportNormal"),
                    SupportBoot = q.GetFieldContent<bool>("SupportBoot"),
                    Access = q.GetFieldContent<int>("Access"),
                }).ToArray());
            foreach (var module in modules)
            {
                var axis = FindAxisConfigItem(module.Key);
                foreach (var m in module.Value) axis.Modules.Add(m);
            }
        }

        public AxisConfigItem FindAxisConfigItem(string id)
        {
            // An unknown id gets a new placeholder item stored under that id, so later lookups
            // return the same object.
            if (ModelConfigs.TryGetValue(id, out var item) == false)
            {
                var temp = ModelConfigs[id] = new AxisConfigItem() { Id = id };
                var fatherIds = temp.FatherIds?.Split(',');
                for (int i = 0; fatherIds != null && i < fatherIds.Length; ++i)
                {
                    var father = FindAxisConfigItem(fatherIds[i]);
                    temp.Fathers.Add(father);
                    father.Sons.Add(father);
                }
            }
            return ModelConfigs[id];
        }
        public AxisGroupConfigItem FindAxisGroupConfigItem(string id)
        {
            // An unknown group id becomes a one-axis group built from the axis with the same id,
            // and is cached for later calls.
            if (GroupConfigs.TryGetValue(id, out var g) == false)
            {
                GroupConfigs[id] = new AxisGroupConfigItem(FindAxisConfigItem(id)) { Id = id };
            }
            return GroupConfigs[id];
        }
    }
}
