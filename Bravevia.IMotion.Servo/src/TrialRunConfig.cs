/*
 * Loads the trial-run configuration from a data set and exposes it in four forms: the parameter
 * address of the simulated-input enable, the SetZone items, the Motion items, and a lookup from
 * (use, parameter) to a parameter index and sub-index. Extract must run before these properties or
 * GetParameterIndex are used, because the collections stay null until then. Every row is parsed
 * through DataTableHelper. Within each table, rows that share an index pair are collapsed by
 * ConfigItem's equality.
 */
using Bravevia.IMotion.Config;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 提供测试运转功能的配置
    /// </summary>
    public class TrialRunConfig : AbstractBaseConfig
    {
        /// <summary>
        /// 模拟输入的参数定义
        /// </summary>
        public (int assortment, int no) SimuConfig { get; private set; }

        /// <summary>
        /// 获取参数的配置
        /// </summary>
        public ReadOnlyCollection<ConfigItem> SetZoneConfigs { get; private set; }

        /// <summary>
        /// 获取运转参数的配置
        /// </summary>
        public ReadOnlyCollection<ConfigItem> MotionConfigs { get; private set; }

        /// <summary>
        /// 获取运转参数索引与值的字典
        /// </summary>
        public ReadOnlyDictionary<(TrialRunUse, TrialParam), (int index, int subIndex)> TrialParamConfigs { get; private set; }

        /// <summary>
        /// 初始化测试运转配置加载对象实例
        /// </summary>
        /// <param name="model">驱动器配置</param>
        public TrialRunConfig(DriveConfigItem model) : base(model, "TestRunParameter") { }

        /// <summary>
        /// 从指定的数据表格中读取配置数据
        /// </summary>
        /// <param name="dataSet">保存着数据的数据表格</param>
        public override void Extract(DataSet dataSet)
        {
            // Tables are looked up by the names Setting, SetZone and Motion. Both item lists must
            // be filled before the dictionary below is built from them.
            SimuConfig = InitSimu(dataSet.Tables["Setting"]);
            SetZoneConfigs = InitSetZoneOrMotion(TrialRunUse.SetZone, dataSet.Tables["SetZone"]);
            MotionConfigs = InitSetZoneOrMotion(TrialRunUse.Motion, dataSet.Tables["Motion"]);
            // The key includes the TrialRunUse, so the same TrialParam may appear in both SetZone
            // and Motion. Two kept rows in one table with the same Name but different index pairs
            // give a duplicate key, and ToDictionary then throws ArgumentException.
            var result = SetZoneConfigs.Concat(MotionConfigs)
                .ToDictionary(p => (p.TrialRunUse, p.TrialParam), p => (p.PrIndex, p.PrSubIndex));
            TrialParamConfigs = new ReadOnlyDictionary<(TrialRunUse, TrialParam), (int index, int subIndex)>(result);
        }

        /// <summary>
        /// 初始化用于模拟的参数索引
        /// </summary>
        /// <param name="dataTable">包含模拟输入参数索引的数据表</param>
        /// <returns></returns>
        private (int, int) InitSimu(DataTable dataTable)
        {
            // Only the first row counts; an empty table yields the default tuple (0, 0) rather
            // than an exception.
            return dataTable.Select()
                .Select(row => (
                    DataTableHelper.GetFieldContent<int>(row, "Assortment"),
                    DataTableHelper.GetFieldContent<int>(row, "No")))
                .FirstOrDefault();
        }

        /// <summary>
        /// 初始化设置区或运转配置参数对象
        /// </summary>
        /// <param name="type">功能</param>
        /// <param name="dataTable">包含运转参数配置的数据表</param>
        /// <returns>返回设置区员运转配置参数列表</returns>
        private ReadOnlyCollection<ConfigItem> InitSetZoneOrMotion(TrialRunUse type, DataTable dataTable)
        {
            // The Name column feeds both the TrialParam enum and the display Name, so its text
            // must convert to a TrialParam. Distinct uses ConfigItem's Equals, which treats rows
            // with equal Assortment and No as the same parameter and keeps the first of them; for
            // example, two rows at (2, 5) leave one item. Array.AsReadOnly wraps the result so
            // callers cannot change the list.
            return Array.AsReadOnly(dataTable.Select()
                .Select(row => new ConfigItem
                {
                    TrialRunUse = type,
                    TrialParam = DataTableHelper.GetFieldContent<TrialParam>(row, "Name"),
                    Name = DataTableHelper.GetFieldContent<string>(row, "Name"),
                    NameLocal = DataTableHelper.GetFieldContent<string>(row, "NameLocal"),
                    SerialNumber = DataTableHelper.GetFieldContent<int>(row, "Order"),
                    PrIndex = DataTableHelper.GetFieldContent<int>(row, "Assortment"),
                    PrSubIndex = DataTableHelper.GetFieldContent<int>(row, "No"),
                    MinValue = DataTableHelper.GetFieldContent<int>(row, "Min"),
                    MaxValue = DataTableHelper.GetFieldContent<int>(row, "Max"),
                    DEFValue = DataTableHelper.GetFieldContent<int>(row, "Default"),
                    Unit = DataTableHelper.GetFieldContent<string>(row, "Unit"),
                    Description = DataTableHelper.GetFieldContent<string>(row, "Description"),
                    Displayed = DataTableHelper.GetFieldContent<bool>(row, "Modify")
                })
                .Distinct(new ConfigItem())
                .ToArray());
        }

        /// <summary>
        /// 获取测试运转参数的索引与子索引
        /// </summary>
        /// <param name="trialRunUse"></param>
        /// <param name="trialParam"></param>
        /// <param name="index"></param>
        /// <param name="subIndex"></param>
        /// <returns>若成功返回true，否则返回false</returns>
        public bool GetParameterIndex(TrialRunUse trialRunUse, TrialParam trialParam,
            out int index, out int subIndex)
        {
            // The outs are zeroed first because C# requires them to be assigned on the false path
            // too, so a missing pair returns false with index 0 and subIndex 0.
            index = subIndex = 0; if (!TrialParamConfigs.TryGetValue((trialRunUse, trialParam), out var result)) return false;
            index = result.index;
            subIndex = result.subIndex;
            return true;
        }

        /// <summary>
        /// 参数配置项
        /// </summary>
        public class ConfigItem : IEqualityComparer<ConfigItem>
        {
            /// <summary>
            /// 获取设置顺序序号
            /// </summary>
            public int SerialNumber { get; set; }

            /// <summary>
            /// 获取设置功能
            /// </summary>
            public TrialRunUse TrialRunUse { get; set; }

            /// <summary>
            /// 获取用于测试运转的测试参数
            /// </summary>
            public TrialParam TrialParam { get; set; }

            /// <summary>
            /// 获取参数英语名称
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// 获取参数母语名称
            /// </summary>
            public string NameLocal { get; set; }

            /// <summary>
            /// 获取参数索引
            /// </summary>
            public int PrIndex { get; set; }

            /// <summary>
            /// 获取参数子索引
            /// </summary>
            public int PrSubIndex { get; set; }

            /// <summary>
            /// 获取参数最小值
            /// </summary>
            public int MinValue { get; set; }

            /// <summary>
            /// 获取参数最大值
            /// </summary>
            public int MaxValue { get; set; }

            /// <summary>
            /// 获取参数默认值
            /// </summary>
            public int DEFValue { get; set; }

            /// <summary>
            /// 获取参数的单位
            /// </summary>
            public string Unit { get; set; }

            /// <summary>
            /// 获取参数的描述
            /// </summary>
            public string Description { get; set; }

            /// <summary>
            /// 获取或设置可修改
            /// </summary>
            public bool Displayed { get; set; }

            /// <summary>
            /// 判断两项是否相等
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            /// <returns></returns>
            public bool Equals(ConfigItem x, ConfigItem y)
            {
                try
                {
                    // object.Equals covers the same-reference and both-null cases. If only one
                    // side is null, reading its PrIndex throws NullReferenceException, and the
                    // catch turns that into false.
                    return object.Equals(x, y) ||
                        x.PrIndex == y.PrIndex && x.PrSubIndex == y.PrSubIndex;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// 计算对象的散列值
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public int GetHashCode(ConfigItem obj)
            {
                return ((long)PrIndex << 32 | (long)PrSubIndex).GetHashCode();
            }
        }
    }
}
