/*
 * Turns configuration tables into typed settings for a servo driver. On Extract each config class
 * pulls its own named tables from the DataSet. BaseConfig builds analog-adjust groups and a single
 * axis-address item. MotorFuncConfig builds seven ordered lists of verification items and can
 * merge their parameter indexes on demand. IntegerTypeEnumHelper reinterprets raw int values
 * according to a declared 16- or 32-bit, signed or unsigned type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    public static class IntegerTypeEnumHelper
    {
        /// <summary>
        /// Returns the width in bits; any value outside the four handled types gives 0 rather than
        /// an error.
        /// </summary>
        public static byte DataBits(this IntegerTypeEnum integerType)
        {
            switch (integerType)
            {
                case IntegerTypeEnum.Int16:
                case IntegerTypeEnum.UInt16:
                    return 16;
                case IntegerTypeEnum.Int32:
                case IntegerTypeEnum.UInt32:
                    return 32;
            }
            return 0;
        }

        /// <summary>
        /// Unlike DataBits, an unhandled type throws ArgumentOutOfRangeException instead of
        /// returning a default.
        /// </summary>
        public static bool Signed(this IntegerTypeEnum integerType)
        {
            switch (integerType)
            {
                case IntegerTypeEnum.Int16:
                case IntegerTypeEnum.Int32:
                    return true;
                case IntegerTypeEnum.UInt16:
                case IntegerTypeEnum.UInt32:
                    return false;
            }
            throw new ArgumentOutOfRangeException(nameof(integerType));
        }

        /// <summary>
        /// Reinterprets the low bits of value as the declared type: 65535 as Int16 gives -1,
        /// 0x12345 as UInt16 keeps the low 16 bits and gives 9029, and -1 as UInt32 gives
        /// 4294967295. Unhandled types return 0.
        /// </summary>
        public static long ToLongValue(this IntegerTypeEnum integerType, int value)
        {
            switch (integerType)
            {
                case IntegerTypeEnum.Int16:
                    return (short)value;
                case IntegerTypeEnum.UInt16:
                    return (ushort)value;
                case IntegerTypeEnum.Int32:
                    return value;
                case IntegerTypeEnum.UInt32:
                    return (uint)value;
            }
            return 0;
        }

        /// <summary>
        /// Converts each raw value through ToLongValue and then scales it, so Int16 values {65535,
        /// 10} with rate 0.1 give {-0.1, 1.0}.
        /// </summary>
        public static double[] ToDoubleValues(this IntegerTypeEnum integerType, IEnumerable<int> values, double rate = 1) =>
            values.Select(p => rate * integerType.ToLongValue(p)).ToArray();
    }

    public class BaseConfig : AbstractBaseConfig
    {
        #region 配置属性
        /// <summary>模拟量调整</summary>
        public Dictionary<int, List<(int Assortment, int No)>> AnalogAdjustItems { get; private set; }
        /// <summary>轴地址</summary>
        public AxisAddressItem AxisAddressItem { get; private set; }
        #endregion 配置属性

        #region 构造函数
        public BaseConfig(DriveConfigItem model) : base(model, "Base") { }
        #endregion 构造函数

        #region 受保护的方法
        /// <summary>
        /// A table missing from the DataSet comes back from the Tables indexer as null, and both
        /// initializers then leave their property null rather than throwing.
        /// </summary>
        public override void Extract(DataSet dataSet)
        {
            InitAnalogAdjust(dataSet.Tables["AnalogAdjust"]);
            InitAxisAddress(dataSet.Tables["AxisAddress"]);
        }
        #endregion 受保护的方法

        #region InitAnalogAdjust
        /// <summary>
        /// Groups rows by their Group column, and each group keeps its (Assortment, No) pairs in
        /// row order. Rows (1,3,5), (1,3,6), (2,4,0) as (Group, Assortment, No) give {1:
        /// [(3,5),(3,6)], 2: [(4,0)]}, and a repeated pair within a group is kept twice.
        /// </summary>
        private void InitAnalogAdjust(DataTable dataTable) =>
            AnalogAdjustItems = dataTable?.Select()
                .Select(row => new
                {
                    Group = row.GetFieldContent<int>("Group"),
                    Index = (
                        row.GetFieldContent<int>("Assortment"),
                        row.GetFieldContent<int>("No")
                    )
                }).GroupBy(p => p.Group).ToDictionary(
                    p => p.Key, p => p.Select(
                        q => q.Index
                    ).ToList()
                );
        #endregion InitAnalogAdjust
        #region InitAxisAddress
        /// <summary>
        /// Only the first row becomes an AxisAddressItem; because the projection is lazy, later
        /// rows are never parsed. Axis holds comma-separated byte numbers such as 0,1,3, and a part
        /// that is not a number from 0 to 255 makes byte.Parse throw. Repeative is true for any
        /// positive value, and an empty table gives null.
        /// </summary>
        private void InitAxisAddress(DataTable dataTable) =>
            AxisAddressItem = dataTable?.Select().Select(row => new
            {
                Name = row.GetFieldContent<string>("Name"),
                Axis = Array.ConvertAll(row.GetFieldContent<string>("Axis").Split(','), byte.Parse),
                Min = row.GetFieldContent<int>("MinAddress"),
                Max = row.GetFieldContent<int>("MaxAddress"),
                Repeative = row.GetFieldContent<int>("Repeative") > 0
            }).Select(p => new AxisAddressItem(
                p.Name, p.Axis, p.Min, p.Max, p.Repeative
            )).FirstOrDefault();
        #endregion InitAxisAddress
    }

    /// <summary>
    /// Holds the axis-address settings taken from one table row: the axes, the MinAddress and
    /// MaxAddress bounds and the Repeative flag, none of which change after construction.
    /// </summary>
    public class AxisAddressItem
    {
        public string Name { get; private set; }
        public ReadOnlyCollection<byte> Axes { get; private set; }
        public int MinAddress { get; private set; }
        public int MaxAddress { get; private set; }
        public bool Repeative { get; private set; }

        #region 构造函数

        public AxisAddressItem(string name, byte[] axes, int minAddress, int maxAddress, bool repeative)
        {
            Name = name;
            // Array.AsReadOnly wraps the caller's array without copying it, so later writes to
            // that array show through Axes.
            Axes = Array.AsReadOnly(axes);
            MinAddress = minAddress;
            MaxAddress = maxAddress;
            Repeative = repeative;
        }
        #endregion 构造函数
    }

    public class MotorFuncConfig : AbstractBaseConfig
    {
        #region 配置属性 
        /// <summary>
        /// Recomputed on every read. It concatenates all seven lists and keeps each distinct
        /// (Assortment, No) pair once, in first-seen order. Concat throws if any list is still
        /// null, so Extract must run before this is read.
        /// </summary>
        public (int Assortment, int No)[] ParameterIndexes =>
            SetupWizardItems.Concat(AutoSettingItems).Concat(PolarPosItems)
            .Concat(SpeedCompensationItems).Concat(MotorAnalyzeItems)
            .Concat(MotorStudyItems).Concat(InstSincalibItems)
            .Select(p => (p.Assortment, p.No))
            .Distinct().ToArray();

        public List<VerificationItem> SetupWizardItems { get; set; }
        public List<VerificationItem> AutoSettingItems { get; set; }
        public List<VerificationItem> PolarPosItems { get; set; }
        public List<VerificationItem> SpeedCompensationItems { get; set; }
        public List<VerificationItem> MotorAnalyzeItems { get; set; }
        public List<VerificationItem> MotorStudyItems { get; set; }
        public List<VerificationItem> InstSincalibItems { get; set; }
        #endregion 配置属性

        #region 构造函数

        public MotorFuncConfig(DriveConfigItem model) : base(model, "MotorFunc")
        {
        }
        #endregion 构造函数

        #region 受保护的方法
        /// <summary>
        /// Each Init call replaces one list, and every listed table must exist, because
        /// InitFuncItems calls Select on the table directly.
        /// </summary>
        public override void Extract(DataSet dataSet)
        {
            InitSetupWizard(dataSet.Tables["SetupWizard"]);
            InitAutoSetting(dataSet.Tables["MotorAutoSetting"]);
            InitPolarPos(dataSet.Tables["MotorPolarPos"]);
            InitSpeedCompensation(dataSet.Tables["SpeedCompensation"]);
            InitMotorAnalyze(dataSet.Tables["MotorAnalyze"]);
            InitMotorStudy(dataSet.Tables["MotorStudy"]);
            InitInstSincalib(dataSet.Tables["InstSincalib"]);
        }
        #endregion 受保护的方法

        #region InitSetupWizard
        private void InitSetupWizard(DataTable dataTable) => SetupWizardItems = InitFuncItems(dataTable);
        #endregion InitSetupWizard
        #region InitAutoSetting
        private void InitAutoSetting(DataTable dataTable) => AutoSettingItems = InitFuncItems(dataTable);
        #endregion InitAutoSetting
        #region InitPolarPos
        private void InitPolarPos(DataTable dataTable) => PolarPosItems = InitFuncItems(dataTable);
        #endregion InitPolarPos
        #region InitSpeedCompensation
        private void InitSpeedCompensation(DataTable dataTable) => SpeedCompensationItems = InitFuncItems(dataTable);
        #endregion InitSpeedCompensation
        #region InitMotorAnalyze
        private void InitMotorAnalyze(DataTable dataTable) => MotorAnalyzeItems = InitFuncItems(dataTable);
        #endregion InitMotorAnalyze
        #region InitMotorStudy
        private void InitMotorStudy(DataTable dataTable) => MotorStudyItems = InitFuncItems(dataTable);
        #endregion InitMotorStudy
        #region InitInstSincalib
        private void InitInstSincalib(DataTable dataTable) => InstSincalibItems = InitFuncItems(dataTable);
        #endregion InitInstSincalib

        #region 私有方法
        /// <summary>
        /// Reads one VerificationItem per row, splitting Expect from a comma-separated field and
        /// leaving Default null. It then orders by Step and then Index; OrderBy is stable, so rows
        /// equal in both keep table order. An empty table gives an empty list.
        /// </summary>
        private List<VerificationItem> InitFuncItems(DataTable dataTable)
        {
            var itemList = new List<VerificationItem>();
            foreach (DataRow dataRow in dataTable.Select())
            {
                itemList.Add(new VerificationItem
                {
                    Step = dataRow.GetFieldContent<int>("Step"),
                    Index = dataRow.GetFieldContent<int>("Index"),
                    Assortment = dataRow.GetFieldContent<int>("Assortment"),
                    No = dataRow.GetFieldContent<int>("No"),
                    Expect = dataRow.GetFieldContents<long>(',', "Expect"),
                    Display = dataRow.GetFieldContent<int>("Display"),
                    VisibleExpression = dataRow.GetFieldContent<string>("VisibleConditions"),
                    EnabledExpression = dataRow.GetFieldContent<string>("EnabledConditions")
                });
            }
            return itemList.OrderBy(p => p.Step).ThenBy(p => p.Index).ToList();
        }
        #endregion 私有方法

        #region 配套类型
        /// <summary>
        /// One row of a motor-function table: Step and Index fix its position, and Assortment and
        /// No form the pair merged into ParameterIndexes.
        /// </summary>
        public class VerificationItem
        {
            public int Step { get; set; }
            public int Index { get; set; }
            public int Assortment { get; set; }
            public int No { get; set; }
            public long[] Expect { get; set; }
            public long? Default { get; set; }
            public int Display { get; set; }
            public string VisibleExpression { get; set; }
            public string EnabledExpression { get; set; }
        }
        #endregion 配套类型
    }
}
