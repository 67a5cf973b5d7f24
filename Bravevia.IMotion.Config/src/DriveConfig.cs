/*
 * Drive configuration catalogue held in static arrays and dictionaries, filled by Extract from the
 * tables of a DataSet and queried by the lookup methods. Extract runs the Init methods in an order
 * where later tables resolve IDs, codes or descriptions against arrays filled earlier: models
 * against series, axes, powers, voltages, comms, encoders and motors; resistance rows against
 * series, powers and voltages; module merging against models. After linking each model to its
 * father, module lists are merged down from fathers to children. Lookups cache composed
 * DriveConfigItem objects in driveModels and attach module lists, the register map and a matching
 * resistance before returning them.
 */
using Bravevia.IMotion.Lib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Bravevia.IMotion.Config
{
    /// <summary>
    /// 驱动器型号配置管理类
    /// </summary>
    public sealed class DriveConfig : AbstractBaseConfig
    {
        /// <summary>
        /// Null if constructing the instance throws in the static constructor; if Analyse throws
        /// instead, it is set but the tables are only partly filled.
        /// </summary>
        public static readonly DriveConfig Instance;

        /// <summary>
        /// 本次运行中用过的驱动器型号
        /// </summary>
        private static readonly Dictionary<string, DriveConfigItem> driveModels = new Dictionary<string, DriveConfigItem>();

        #region configs
        /// <summary>
        /// 驱动器系列配置
        /// </summary>
        public static SeriesConfigItem[] SeriesConfigs { get; private set; } = new SeriesConfigItem[0];

        /// <summary>
        /// 驱动器轴配置
        /// </summary>
        public static AxisConfigItem[] AxisConfigs { get; private set; } = new AxisConfigItem[0];

        /// <summary>
        /// 功率配置
        /// </summary>
        public static PowerConfigItem[] PowerConfigs { get; private set; } = new PowerConfigItem[0];

        /// <summary>
        /// 电压配置
        /// </summary>
        public static VoltageConfigItem[] VoltageConfigs { get; private set; } = new VoltageConfigItem[0];

        /// <summary>
        /// 驱动器系列&功率&电压的组合配置
        /// </summary>
        public static ResistanceConfigItem[] ResistanceConfigs { get; private set; } = new ResistanceConfigItem[0];

        /// <summary>
        /// 通信功能配置
        /// </summary>
        public static CommConfigItem[] CommConfigs { get; private set; } = new CommConfigItem[0];

        /// <summary>
        /// 编码器配置
        /// </summary>
        public static BaseConfigItem[] EncoderConfigs { get; private set; } = new BaseConfigItem[0];

        /// <summary>
        /// 电机配置
        /// </summary>
        public static BaseConfigItem[] MotorConfigs { get; private set; } = new BaseConfigItem[0];

        /// <summary>
        /// 附加功能配置
        /// </summary>
        public static BaseConfigItem[] ExtraConfigs { get; private set; } = new BaseConfigItem[0];

        /// <summary>
        /// 'product'型号和驱动器型号的对应关系
        /// </summary>
        public static Dictionary<int, string> Products { get; private set; } = new Dictionary<int, string>();

        /// <summary>
        /// 模块对应normal和boot的一种配置
        /// </summary>
        public static Dictionary<string, (List<string> normal, List<string> boot)> ModuleConfigs { get; private set; } = new Dictionary<string, (List<string> normal, List<string> boot)>();

        /// <summary>
        /// 模块的命令配置
        /// </summary>
        public static Dictionary<string, (RegisterItem name, byte axis, byte assortment, byte no)[]> RegisterConfigs { get; internal set; } = new Dictionary<string, (RegisterItem name, byte axis, byte assortment, byte no)[]>();

        /// <summary>
        /// 驱动器型号表达式
        /// </summary>
        public static Dictionary<string, ModelConfigItem> ModelConfigs { get; private set; } = new Dictionary<string, ModelConfigItem>();
        #endregion

        /// <summary>
        /// Runs once before the first use of any static member. Errors are logged with their
        /// chained messages and not rethrown, so tables never reached keep their empty initial
        /// values.
        /// </summary>
        static DriveConfig()
        {
            try
            {
                Instance = new DriveConfig();
                Instance.Analyse();
            }
            catch (Exception ex)
            {
                LogHelper.Error("DriverModelConfig Constructor", ex.GetChainMessage(" => "), Lib.LogLevel.High);
            }
        }

        private DriveConfig() : base(null, new string[] { "Driver" }) { }

        /// <summary>
        /// 全部的驱动器型号
        /// </summary>
        public static IEnumerable<DriveConfigItem> AllDriveModels { get => driveModels.Values; }

        /// <summary>
        /// 返回驱动器型号配置项，可能为null（写错、未签入的型号等）
        /// </summary>
        /// <param name="driveModel">类似“VM57”或“V24A4”</param>
        /// <returns></returns>
        public DriveConfigItem this[string driveModel] => GetDriveModel(driveModel);

        /// <summary>
        /// 返回驱动器型号配置项，可能为null（写错、未签入的型号等）
        /// </summary>
        /// <param name="driveModel">类似“VM57”或“V24A4”</param>
        /// <returns></returns>
        public static DriveConfigItem GetDriveModel(string driveModel)
        {
            // Null or empty input yields null and is not cached.
            if(string.IsNullOrEmpty(driveModel))
            {
                return null;
            }

            // Hyphens are removed before lookup and caching, so "VM-57" and "VM57" share one cache
            // entry.
            driveModel = driveModel.Replace("-", string.Empty);

            // A cache hit returns the same instance, with whatever an earlier call attached to it.
            if(driveModels.ContainsKey(driveModel))
            {
                return driveModels[driveModel];
            }

            // Every model's Filter is tried on the input and on the input with "0000" appended;
            // the candidates are ordered by their index, highest first.
            var m = ModelConfigs.Values.SelectMany(p => new[] { p.Filter(driveModel), p.Filter(driveModel + "0000") }).OrderByDescending(p => p.index).ToArray();
            // No models, or a best index below zero, means no match; such failures are not cached.
            if (m.Length == 0 || m[0].index < 0)
            {
                return null;
            }

            var result = m[0].model;

            // The result is cached under the hyphen-free input before modules, registers and
            // resistance are attached to it.
            driveModels[driveModel] = result;

            // Module and register data are looked up by the model's ID and copied, lists into
            // arrays and tuples into a read-only dictionary.
            if (ModuleConfigs.TryGetValue(result.Model.Id, out var md))
            {
                result.NormalModules = md.normal.ToArray();
                result.BootModules = md.boot.ToArray();
            }
            if (RegisterConfigs.TryGetValue(result.Model.Id, out var hs))
            {
                result.Register = hs.ToReadOnlyDictionary(p => p.name, p => (p.axis, p.assortment, p.no));
            }

            // Resistance is the first row whose series and voltage match the result and whose
            // power equals the result's first power; null when none matches.
            result.Resistance = ResistanceConfigs.FirstOrDefault(p => p.Series == result.Series && p.Voltage == result.Voltage && p.Power == result.Powers.FirstOrDefault());

            return result;
        }

        /// <summary>
        /// Returns null unless model, servo axis, powers, voltage, comm and motor are all given. A
        /// cached item with the same options is reused; otherwise the model builds a new one.
        /// </summary>
        public static DriveConfigItem GetDriverModel(ModelConfigItem model, AxisConfigItem servoAxis, IEnumerable<PowerConfigItem> powers, VoltageConfigItem voltage, CommConfigItem comm, BaseConfigItem encoder, BaseConfigItem motor, BaseConfigItem specification)
        {
            if (model == null || servoAxis == null || powers == null || voltage == null || comm == null || motor == null)
            {
                return null;
            }

            // A null encoder matches any cached encoder, but specification must match exactly, so
            // a null specification only matches cached items whose Specification is null. Powers
            // are compared with PowersEqual.
            var result = driveModels.Values.FirstOrDefault(p => p.Model == model && p.ServoAxis == servoAxis && PowersEqual(p.Powers, powers) && p.Voltage == voltage && p.Comm == comm && (encoder == null || p.Encoder == encoder) && p.Motor == motor && (p.Specification == specification))
                ?? model.NewDriverModelConfigItem(servoAxis, powers, voltage, comm, encoder, motor, specification);

            if (ModuleConfigs.TryGetValue(result.Model.Id, out var md))
            {
                result.NormalModules = md.normal.ToArray();
                result.BootModules = md.boot.ToArray();
            }
            if (RegisterConfigs.TryGetValue(result.Model.Id, out var hs))
            {
                result.Register = hs.ToReadOnlyDictionary(p => p.name, p => (p.axis, p.assortment, p.no));
            }

            result.Resistance = ResistanceConfigs.FirstOrDefault(p => p.Series == result.Series && p.Voltage == result.Voltage && p.Power == result.Powers.FirstOrDefault());

            // The item is stored under its OriginalModel, replacing any entry with the same key,
            // and returned.
            return driveModels[result.OriginalModel] = result;
        }

        /// <summary>
        /// 按轴组、尺寸等选项组合出驱动器型号
        /// </summary>
        public static DriveConfigItem GetModel(ModelConfigItem model, AxisGroupConfigItem axisGroup, IEnumerable<PowerConfigItem> powers, VoltageConfigItem voltage, CommConfigItem comm, BaseConfigItem encoder, BaseConfigItem motor, BaseConfigItem specification, BaseConfigItem size)
        {
            // Always uses the model's first servo axis configuration; a null model reaches
            // GetDriverModel as null and yields null.
            var result = GetDriverModel(model, model?.ServoAxisConfigs?.FirstOrDefault(), powers, voltage, comm, encoder, motor, specification);
            if (result != null && axisGroup != null)
            {
                // The axis group is written onto the returned item, which may be a cached instance
                // shared with earlier callers.
                result.AxisGroup = axisGroup;
            }
            return result;
        }

        /// <summary>
        /// 型号的继承链，从最上层的父型号到型号自身
        /// </summary>
        public static List<ModelConfigItem> GetChainModelConfigItems(string modelId)
        {
            // Walks Father links upwards, inserting each model at the front, and stops at a null
            // father or at a model already in the chain. Example: C's father is B and B's is A, so
            // the result is [A, B, C]. A null or unknown ID gives an empty list.
            var chain = new List<ModelConfigItem>();
            for (var model = modelId == null ? null : ModelConfigs.TryGetValue(modelId, out var m) ? m : null; model != null && !chain.Contains(model); model = model.Father)
            {
                chain.Insert(0, model);
            }
            return chain;
        }

        /// <summary>
        /// Order matters: each Init resolves references against arrays filled by the calls above
        /// it. Only InitProduct tolerates a missing table; the others call Select on the table.
        /// </summary>
        public override void Extract(DataSet dataSet)
        {
            InitAxis(dataSet.Tables["Axis"]);
            InitSeries(dataSet.Tables["Series"]);
            InitPower(dataSet.Tables["Power"]);
            InitVoltage(dataSet.Tables["Voltage"]);
            InitResistance(dataSet.Tables["Resistance"]);
            InitExtra(dataSet.Tables["Extra"]);
            InitComm(dataSet.Tables["Comm"]);
            InitEncoder(dataSet.Tables["Encoder"]);
            InitMotor(dataSet.Tables["Motor"]);
            InitModel(dataSet.Tables["Model"]);
            InitModule(dataSet.Tables["Module"]);
            InitRegister(dataSet.Tables["Register"]);
            InitProduct(dataSet.Tables["Product"]);
        }

        private void InitAxis(DataTable dataTable)
        {
            AxisConfigs = dataTable.Select().Select(row =>
            {
                var a = new AxisConfigItem();
                a.Id = DataTableHelper.GetFieldContent<string>(row, "ID");
                a.Code = DataTableHelper.GetFieldContent<string>(row, "Code");
                a.Description = DataTableHelper.GetFieldContent<string>(row, "Description");
                a.AxisNum = DataTableHelper.GetFieldContent<int>(row, "Num");

                // The Index column is a comma list of integers, for example "0,1" becomes [0, 1];
                // a non-numeric entry makes int.Parse throw.
                a.Index = Array.ConvertAll(DataTableHelper.GetFieldContent<string>(row, "Index").Split(','), int.Parse);
                a.IsServo = DataTableHelper.GetFieldContent<bool>(row, "isservo");

                return a;
            }).ToArray();
        }

        /// <summary>
        /// Series whose enabled column is false are dropped, so models referring to them get a null
        /// Series.
        /// </summary>
        private void InitSeries(DataTable dataTable)
        {
            SeriesConfigs = dataTable.Select().Select(row => new SeriesConfigItem
            {
                Id = DataTableHelper.GetFieldContent<string>(row, "ID"),
                Code = DataTableHelper.GetFieldContent<string>(row, "Code"),
                Description = DataTableHelper.GetFieldContent<string>(row, "Description"),
                Enabled = DataTableHelper.GetFieldContent<bool>(row, "enabled"),
                SeriesType = DataTableHelper.GetFieldContent(row, "SeriesType", SeriesType.None)
            }).Where(p => p.Enabled).ToArray();
        }

        private void InitPower(DataTable dataTable)
        {
            // IBase is parsed with the current culture's number format.
            PowerConfigs = dataTable.Select().Select(row => new PowerConfigItem
            {
                Id = DataTableHelper.GetFieldContent<string>(row, "ID"),
                Code = DataTableHelper.GetFieldContent<string>(row, "Code"),
                Description = DataTableHelper.GetFieldContent<string>(row, "Description"),
                IBase = double.Parse(DataTableHelper.GetFieldContent<string>(row, "IBase"))
            }).ToArray();
        }

        private void InitVoltage(DataTable dataTable)
        {
            VoltageConfigs = dataTable.Select().Select(row => new VoltageConfigItem
            {
                Id = DataTableHelper.GetFieldContent<string>(row, "ID"),
                Code = DataTableHelper.GetFieldContent<string>(row, "Code"),
                Description = DataTableHelper.GetFieldContent<string>(row, "Description")
            }).ToArray();
        }

        private void InitResistance(DataTable dataTable)
        {
            // Series are matched by Code, but power and voltage by Description; a value with no
            // match leaves that member null.
            ResistanceConfigs = dataTable.Select().Select(row => new ResistanceConfigItem
            {
                Series = SeriesConfigs.FirstOrDefault(p => p.Code == DataTableHelper.GetFieldContent<string>(row, "Series")),
                Power = PowerConfigs.FirstOrDefault(p => p.Description == DataTableHelper.GetFieldContent<string>(row, "Power")),
                Voltage = VoltageConfigs.FirstOrDefault(p => p.Description == DataTableHelper.GetFieldContent<string>(row, "Voltage")),
                Resistance = DataTableHelper.GetFieldContent<double>(row, "Resistance")
            }).ToArray();
        }

        private void InitComm(DataTable dataTable)
        {
            // A missing or unreadable Type becomes CommType.None.
            CommConfigs = dataTable.Select().Select(row => new CommConfigItem
            {
                Id = DataTableHelper.GetFieldContent<string>(row, "ID"),
                Code = DataTableHelper.GetFieldContent<string>(row, "Code"),
                Description = DataTableHelper.GetFieldContent<string>(row, "Description"),
                Type = DataTableHelper.GetFieldContent<CommType>(row, "Type", CommType.None)
            }).ToArray();
        }

        private void InitEncoder(DataTable dataTable)
        {
            EncoderConfigs = dataTable.Select().Select(row => new BaseConfigItem
            {
                Id = DataTableHelper.GetFieldContent<string>(row, "ID"),
                Code = DataTableHelper.GetFieldContent<string>(row, "Code"),
                Description = DataTableHelper.GetFieldContent<string>(row, "Description")
            }).ToArray();
        }

        private void InitMotor(DataTable dataTable)
        {
            MotorConfigs = dataTable.Select().Select(row => new BaseConfigItem
            {
                Id = DataTableHelper.GetFieldContent<string>(row, "ID"),
                Code = DataTableHelper.GetFieldContent<string>(row, "Code"),
                Description = DataTableHelper.GetFieldContent<string>(row, "Description")
            }).ToArray();
        }

        private void InitExtra(DataTable dataTable)
        {
            ExtraConfigs = dataTable.Select().Select(row => new BaseConfigItem()
            {
                Id = DataTableHelper.GetFieldContent<string>(row, "ID"),
                Code = DataTableHelper.GetFieldContent<string>(row, "Code"),
                Description = DataTableHelper.GetFieldContent<string>(row, "Description")
            }).ToArray();
        }

        private void InitModel(DataTable dataTable)
        {
            // Each row yields its ID, its father_id (read with the row's own ID as the fallback)
            // and a populated model; ToDictionary throws on a duplicate ID.
            var result = dataTable.Select().Select(row => new { row, id = DataTableHelper.GetFieldContent<string>(row, "ID") })
                .Select(a => new { a, id = DataTableHelper.GetFieldContent<string>(a.row, "father_id", a.id) })
                .Select(a => new
                {
                    a,
                    series_id = DataTableHelper.GetFieldContent<string>(a.a.row, "series_id")
                }).Select(a =>
                  {
                      var mid = a.a.a.id;
                      var fid = a.a.id;
                      var model = new ModelConfigItem();
                      model.Id = a.a.a.id;
                      model.Code = DataTableHelper.GetFieldContent<string>(a.a.a.row, "param_group");
                      model.Name = DataTableHelper.GetFieldContent<string>(a.a.a.row, "model_sn_name");
                      model.Description = DataTableHelper.GetFieldContent<string>(a.a.a.row, "model_description");

                      // Series is looked up by ID among the enabled series only.
                      model.Series = Find(SeriesConfigs, DataTableHelper.GetFieldContent<string>(a.a.a.row, "series_id"));
                      // ID columns are comma lists resolved through Split, which drops unknown IDs
                      // and orders the result by the configuration table.
                      model.ServoAxisConfigs = Split(AxisConfigs, DataTableHelper.GetFieldContent<string>(a.a.a.row, "servo_axis_id"));
                      model.CommonAxisConfigs = Split(AxisConfigs, DataTableHelper.GetFieldContent<string>(a.a.a.row, "common_axis_id"));

                      model.PowerNum = DataTableHelper.GetFieldContent<int>(a.a.a.row, "power_num");
                      model.PowerOptions = Split(PowerConfigs, DataTableHelper.GetFieldContent<string>(a.a.a.row, "power_id"));
                      model.VoltageOptions = Split(VoltageConfigs, DataTableHelper.GetFieldContent<string>(a.a.a.row, "voltage_id"));
                      model.CommOptions = Split(CommConfigs, DataTableHelper.GetFieldContent<string>(a.a.a.row, "comm_id"));

                      model.EncoderOptions = Split(EncoderConfigs, DataTableHelper.GetFieldContent<string>(a.a.a.row, "encoder_id"));
                      model.MotorOptions = Split(MotorConfigs, DataTableHelper.GetFieldContent<string>(a.a.a.row, "motor_id"));
                      // Specification options are always empty here.
                      model.SpecificationOptions = new BaseConfigItem[0];
                      // Axis group IDs are split at commas and each is resolved through
                      // AxisConfig; a missing column gives no groups.
                      model.AxisGroupOptions = (DataTableHelper.GetFieldContents<string>(a.a.a.row, ',', "axis_group_id") ?? new string[0]).Select(AxisConfig.Instance.FindAxisGroupConfigItem).ToArray();

                      model.OriginalFormat = DataTableHelper.GetFieldContent<string>(a.a.a.row, "original_format");
                      model.DisplayFormat = DataTableHelper.GetFieldContent<string>(a.a.a.row, "display_format");

                      return (mid, fid, model);
                  }).ToDictionary(p => p.mid, p => (p.fid, p.model));

            foreach (var kv in result)
            {
                var mid = kv.Key;
                var fid = kv.Value.fid;
                var child = kv.Value.model;

                // A model whose father ID equals its own or names no loaded row keeps no Father.
                if (mid != fid && result.ContainsKey(fid))
                {
                    child.Father = result[fid].model;
                }
            }

            // Replaces the whole model table; cached DriveConfigItem objects are not cleared.
            ModelConfigs = result.ToDictionary(p => p.Key, p => p.Value.model);
        }

        private void InitModule(DataTable dataTable)
        {
            var results = new Dictionary<string, List<(string, bool)>>();

            foreach (var row in dataTable.Rows.Cast<DataRow>())
            {
                // Each row names one module and flags whether it supports normal mode, boot mode,
                // or both.
                var md = row.Field<string>("module");
                var normal = DataTableHelper.GetFieldContent<bool>(row, "supportNormal", false);
                var boot = DataTableHelper.GetFieldContent<bool>(row, "supportBoot", false);
                // model_id is a comma list; empty entries are skipped, so "A,,B" counts as A and
                // B.
                var ids = DataTableHelper.GetFieldContent<string>(row, "model_id").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var id in ids)
                {
                    if (!results.ContainsKey(id))
                    {
                        results[id] = new List<(string, bool)>();
                    }
                    // A module with both flags goes into both lists; with neither it is not
                    // recorded.
                    if (normal)
                    {
                        results[id].Add((md, false));
                    }
                    if (boot)
                    {
                        results[id].Add((md, true));
                    }
                }
            }


            // Splits each model's entries into normal and boot module names, keeping row order.
            ModuleConfigs = results.ToDictionary(p => p.Key, p => (p.Value.Where(q => !q.Item2).Select(q => q.Item1).ToList(), p.Value.Where(q => q.Item2).Select(q => q.Item1).ToList()));


            // 向上递归增加父类模块命令
            List<string> appendIds = new List<string>();
            // appendId returns the model and all its ancestors, so models already covered by an
            // earlier chain are skipped. This needs ModelConfigs, so InitModel must run first.
            foreach (var d in ModelConfigs.Keys)
            {
                if (!appendIds.Contains(d))
                {
                    appendIds.AddRange(appendId(d));
                }
            }
        }

        private void InitRegister(DataTable dataTable)
        {
            var results = new Dictionary<string, List<(RegisterItem name, byte axis, byte assortment, byte no)>>();
            foreach (var row in dataTable.Rows.Cast<DataRow>())
            {
                var registerItem = DataTableHelper.GetFieldContent<RegisterItem>(row, "Name");
                // Axis, assortment and number are parsed as bytes, so each must lie in 0 to 255 or
                // parsing throws.
                var axis = byte.Parse(DataTableHelper.GetFieldContent<string>(row, "Axis"));
                var assortment = byte.Parse(DataTableHelper.GetFieldContent<string>(row, "Assortment"));
                var no = byte.Parse(DataTableHelper.GetFieldContent<string>(row, "No"));

                // Registers are attached to each listed model ID; unlike modules, they are not
                // inherited from father models.
                var ids = DataTableHelper.GetFieldContent<string>(row, "model_id").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var id in ids)
                {
                    if (!results.ContainsKey(id))
                    {
                        results[id] = new List<(RegisterItem name, byte axis, byte assortment, byte no)>();
                    }
                    results[id].Add((registerItem, axis, assortment, no));
                }
            }

            RegisterConfigs = results.ToDictionary(p => p.Key, p => p.Value.ToArray());
        }

        private void InitProduct(DataTable dataTable)
        {
            // A missing table adds nothing; the dictionary is not cleared first, and a later row
            // with the same PdCode replaces the earlier driver model.
            for (int i = 0; dataTable != null && i < dataTable.Rows.Count; i++) // 'product'格式的对应关系
            {
                int pdCode = DataTableHelper.GetFieldContent<int>(dataTable.Rows[i], "PdCode");
                string driverModel = DataTableHelper.GetFieldContent<string>(dataTable.Rows[i], "DriverModel");
                string description = DataTableHelper.GetFieldContent<string>(dataTable.Rows[i], "Description");

                Products[pdCode] = driverModel;
            }
        }

        /// <summary>
        /// Compares two power lists as multisets: both are ordered by Id, then by hash code, and
        /// compared element by element. Example: [P2, P1] equals [P1, P2], but [P1] does not equal
        /// [P1, P1].
        /// </summary>
        internal static bool PowersEqual(IEnumerable<PowerConfigItem> powers1, IEnumerable<PowerConfigItem> powers2)
        {
            powers1 = powers1.OrderBy(p => p.Id).ThenBy(p => p.GetHashCode());
            powers2 = powers2.OrderBy(p => p.Id).ThenBy(p => p.GetHashCode());
            return powers1.SequenceEqual(powers2);
        }

        /// <summary>
        /// Returns the first item with the given ID, or null when none has it.
        /// </summary>
        internal static T Find<T>(IEnumerable<T> configItems, string id) where T : BaseConfigItem => configItems.FirstOrDefault(p => p.Id == id);

        /// <summary>
        /// Resolves a comma-separated ID list against the items, keeping the items' order; unknown
        /// IDs are dropped and a null, empty or failing input gives an empty array. Example: items
        /// [A, B, C] and "C,A,X" give [A, C].
        /// </summary>
        internal static T[] Split<T>(IEnumerable<T> configItems, string str) where T : BaseConfigItem
        {
            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    return configItems.Join(str.Split(','), p => p.Id, p => p, (p, q) => p).ToArray();
                }
            }
            catch (Exception) { }
            return new T[0];
        }

        /// <summary>
        /// Returns mid followed by its ancestors' IDs. The father is processed first, so its module
        /// lists already include those inherited from higher up; this model's lists then become the
        /// father's entries followed by its own, with duplicates removed. A model without a father
        /// keeps its lists unchanged.
        /// </summary>
        internal static List<string> appendId(string mid)
        {
            var ids = new List<string> { mid };
            if (ModelConfigs.TryGetValue(mid, out var model) && model.Father != null && model.Father != model)
            {
                var fid = model.Father.Id;
                ids.AddRange(appendId(fid));
                var normal = new List<string>();
                var boot = new List<string>();
                if (ModuleConfigs.TryGetValue(fid, out var md))
                {
                    normal.AddRange(md.normal);
                    boot.AddRange(md.boot);
                }
                if (ModuleConfigs.TryGetValue(mid, out var md2))
                {
                    normal.AddRange(md2.normal);
                    boot.AddRange(md2.boot);
                }
                ModuleConfigs[mid] = (normal.Distinct().ToList(), boot.Distinct().ToList());
            }

            return ids;
        }
    }
}
