/*
 * Builds a servo drive's parameter and object-dictionary settings from the tables of a DataSet,
 * makes one copy of each setting per axis, and groups them into categories for each axis. Extract
 * is the entry point. It first fills Formats, because both builders pass Formats to the item
 * constructors. It then builds the Pr items and the EtherCAT object items, and last the
 * categories, which group both item lists by axis and address block. Per-axis copies are made by
 * reflection in Reproduce, so copies share reference values such as arrays until the code assigns
 * new ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 伺服通用模式参数
    /// </summary>
    public class ParameterConfigItem
    {
        /// <summary>
        /// 绑定对象字典
        /// </summary>
        public bool IsMappedObject { get; set; }
        /// <summary>
        /// 显示格式
        /// </summary>
        public string Format { get; set; }
        /// <summary>
        /// 轴
        /// </summary>
        public int Axis { get; set; }
        /// <summary>
        /// 编号索引
        /// </summary>
        public virtual int PrIndex { get; set; }
        /// <summary>
        /// 编号子索引
        /// </summary>
        public virtual int PrSubIndex { get; set; }
        /// <summary>
        /// 绑定参数索引
        /// </summary>
        public virtual int ECIndex
        {
            // For a mapped item, the address is a 0x3000 base plus 0x800 per axis plus PrIndex;
            // for example, Axis 1 and PrIndex 5 give 0x3805. An unmapped item gives -1. The empty
            // setter lets Reproduce see a readable and writable property and copy it, but the
            // written value is discarded, so the result always follows Axis and PrIndex.
            get => IsMappedObject ? 0x3000 + Axis * 0x800 + PrIndex : -1;
            set { }
        }
        /// <summary>
        /// 绑定参数子索引
        /// </summary>
        public virtual int ECSubIndex
        {
            // The sub-index is one above PrSubIndex, so PrSubIndex 0 maps to sub-index 1; an
            // unmapped item gives -1.
            get => IsMappedObject ? PrSubIndex + 1 : -1;
            set { }
        }
        /// <summary>
        /// 名称
        /// </summary>
        public string[] Names { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string[] Descriptions { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string[] Units { get; set; }
        /// <summary>
        /// 选项
        /// </summary>
        public string[] Inputs { get; set; }
        /// <summary>
        /// 最大值
        /// </summary>
        public long MaxValue { get; set; }
        /// <summary>
        /// 最小值
        /// </summary>
        public long MinValue { get; set; }
        /// <summary>
        /// 默认值
        /// </summary>
        public object DEFValue { get; set; }
        /// <summary>
        /// 编辑类型
        /// </summary>
        public ParameterEditType EditType { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public ParameterType Type { get; set; } = ParameterType.Normal;
        /// <summary>
        /// 数据
        /// </summary>
        public EC_DataType DataType { get; set; } = EC_DataType.INTEGER32;
        /// <summary>
        /// 数据长度
        /// </summary>
        public int DataLength { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public byte Bit0 { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public byte Bit1 { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public byte Bit2 { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public byte Bit3 { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public byte Bit4 { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public byte Bit5 { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public byte Bit6 { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public byte Bit7 { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public byte Bit8 { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public byte Bit9 { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public byte Bit10 { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public byte Bit11 { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public byte Bit12_Bit15 { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public ushort Attribute
        {
            // Bit0 to Bit11 each fill one bit and Bit12_Bit15 fills bits 12 to 15. For example,
            // Bit0 = 1, Bit3 = 1 and Bit12_Bit15 = 2 pack to 0x2009, which HasAttribute then tests
            // bit by bit.
            get => (ushort)(
                Bit0 |
                Bit1 << 1 |
                Bit2 << 2 |
                Bit3 << 3 |
                Bit4 << 4 |
                Bit5 << 5 |
                Bit6 << 6 |
                Bit7 << 7 |
                Bit8 << 8 |
                Bit9 << 9 |
                Bit10 << 10 |
                Bit11 << 11 |
                Bit12_Bit15 << 12);

            // Unpacks the word into the same fields, so setting 0x2009 gives back Bit0 = 1, Bit3 =
            // 1 and Bit12_Bit15 = 2, with all other bits 0.
            set
            {
                Bit0 = (byte)((value >> 0) & 0x01);
                Bit1 = (byte)((value >> 1) & 0x01);
                Bit2 = (byte)((value >> 2) & 0x01);
                Bit3 = (byte)((value >> 3) & 0x01);
                Bit4 = (byte)((value >> 4) & 0x01);
                Bit5 = (byte)((value >> 5) & 0x01);
                Bit6 = (byte)((value >> 6) & 0x01);
                Bit7 = (byte)((value >> 7) & 0x01);
                Bit8 = (byte)((value >> 8) & 0x01);
                Bit9 = (byte)((value >> 9) & 0x01);
                Bit10 = (byte)((value >> 10) & 0x01);
                Bit11 = (byte)((value >> 11) & 0x01);
                // Only the top field keeps four bits, masked with 0x0F; every other field is
                // masked to a single bit.
                Bit12_Bit15 = (byte)((value >> 12) & 0x0F);
            }
        }
        /// <summary>
        /// 判断是否存在指定属性
        /// </summary>
        /// <param name="bit"></param>
        /// <returns></returns>
        public bool HasAttribute(ParameterAttribute bit) => (Attribute & (1 << (int)bit)) != 0;
        /// <summary>
        /// 构造函数
        /// </summary>
        public ParameterConfigItem() { }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dataRow"></param>
        /// <param name="isMappedObject"></param>
        /// <param name="formats"></param>
        public ParameterConfigItem(DataRow dataRow, bool isMappedObject = false, Dictionary<ParameterType, string> formats = null)
        {
            IsMappedObject = isMappedObject;
            Type = ParameterType.Normal;
            // The Address table's entry for Normal wins; without one, Pr numbers are shown as in
            // Pr3.05.
            Format = formats != null && formats.TryGetValue(Type, out var format) ? format : "Pr{0:D}.{1:D2}";
            PrIndex = dataRow.GetFieldsContent<int>("Assortment", "PrIndex");
            PrSubIndex = dataRow.GetFieldsContent<int>("No", "PrSubIndex");
            // Names and Units start as one-element arrays; SetExtraDescription can later put extra
            // entries at higher slots.
            Names = new[] { dataRow["Name"].ToString() };
            Units = new[] { dataRow["Unit"].ToString() };
            MaxValue = dataRow.GetFieldsContent<long>("MaxValue", "Max");
            MinValue = dataRow.GetFieldsContent<long>("MinValue", "Min");
            // The default is stored as a boxed int, while the limits are read as long.
            DEFValue = dataRow.GetFieldContent<int>("Default");
            EditType = dataRow.GetFieldContent<ParameterEditType>("InputType");
            Bit0 = dataRow.GetFieldContent<byte>("Bit0");
            Bit1 = dataRow.GetFieldContent<byte>("Bit1");
            Bit2 = dataRow.GetFieldContent<byte>("Bit2");
            Bit3 = dataRow.GetFieldContent<byte>("Bit3");
            Bit4 = dataRow.GetFieldContent<byte>("Bit4");
            Bit5 = dataRow.GetFieldContent<byte>("Bit5");
            Bit6 = dataRow.GetFieldContent<byte>("Bit6");
            Bit7 = dataRow.GetFieldContent<byte>("Bit7");
            Bit8 = dataRow.GetFieldContent<byte>("Bit8");
            Bit9 = dataRow.GetFieldContent<byte>("Bit9");
            Bit10 = dataRow.GetFieldContent<byte>("Bit10");
            Bit11 = dataRow.GetFieldContent<byte>("Bit11");
            Bit12_Bit15 = dataRow.GetFieldContent<byte>("Bit12_Bit15");

            // Pr items are always 4-byte INTEGER32 here; the EtherCAT subclass replaces these
            // values with the row's Type and Size.
            DataType = EC_DataType.INTEGER32;
            DataLength = 4;
        }
        /// <summary>
        /// 设置额外的描述
        /// </summary>
        /// <param name="row"></param>
        public virtual void SetExtraDescription(DataRow row)
        {
            // A negative Index is clamped to slot 0, and minSize is the array length needed to
            // hold that slot.
            int index = Math.Max(0, row.GetFieldContent<int>("Index"));
            int minSize = index + 1;
            // The method is called on every axis copy of an item, so a row changes only the copy
            // whose axis and both indices match it; the other copies return unchanged.
            if (Axis != row.GetFieldContent<int>("Axis")
             || PrIndex != row.GetFieldsContent<int>("PrIndex", "Assortment")
             || PrSubIndex != row.GetFieldsContent<int>("PrSubIndex", "No")) return;

            void SetValue<T>(ref T[] array, T value)
            {
                // Missing arrays are created and short ones grown, and existing entries are kept in a
                // copy, as the axis copies of an item share its arrays.
                // For example, Names of length 1 with Index 2 becomes length 3, with slot 1 left
                // null.
                array = array?.ToArray() ?? new T[minSize];
                if (array.Length < minSize)
                {
                    Array.Resize(ref array, minSize);
                }
                array[index] = value;
            }

            // Properties can't be passed by ref, so each array goes through a local and is
            // assigned back afterwards.
            var names = Names;
            SetValue(ref names, row.GetFieldContent<string>("Name"));
            Names = names;
            var descriptions = Descriptions;
            SetValue(ref descriptions, row.GetFieldContent<string>("Description"));
            Descriptions = descriptions;
            var units = Units;
            SetValue(ref units, row.GetFieldContent<string>("Unit"));
            Units = units;
        }
        /// <summary>
        /// 克隆
        /// </summary>
        /// <param name="axes"></param>
        /// <returns></returns>
        public ParameterConfigItem[] Reproduce(params int[] axes)
        {
            // Makes one copy of the item per given axis; an empty list gives an empty array.
            var reproduceItems = new List<ParameterConfigItem>();
            foreach (int axis in axes)
            {
                // The copy is built from the runtime type, which needs a public parameterless
                // constructor.
                ParameterConfigItem paramConfig = (ParameterConfigItem)Activator.CreateInstance(GetType());
                foreach (var prop in GetType().GetProperties()
                    .Where(p => p.GetMethod != null && p.SetMethod != null))
                {
                    // Each property with a getter and a setter is copied by value; arrays such as
                    // Names are shared by reference with the template.
                    prop.SetValue(paramConfig, prop.GetValue(this));
                }
                // Axis is set after the copy, so the computed ECIndex of a base item follows the
                // new axis.
                paramConfig.Axis = axis;
                reproduceItems.Add(paramConfig);
            }
            return reproduceItems.ToArray();
        }
    }
    /// <summary>
    /// 伺服EtherCAT模式参数
    /// </summary>
    public class EtherCATParameterConfigItem : ParameterConfigItem
    {
        /// <summary>
        /// 编号索引
        /// </summary>
        public override int PrIndex { get; set; }
        /// <summary>
        /// 编号子索引
        /// </summary>
        public override int PrSubIndex { get; set; }
        /// <summary>
        /// 绑定参数索引
        /// </summary>
        public override int ECIndex { get; set; }
        /// <summary>
        /// 绑定参数子索引
        /// </summary>
        public override int ECSubIndex { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public EtherCATParameterConfigItem() { }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dataRow"></param>
        /// <param name="formats"></param>
        public EtherCATParameterConfigItem(DataRow dataRow, Dictionary<ParameterType,string> formats = null) : base(dataRow)
        {
            // The base constructor has already read the common columns as an unmapped Normal item;
            // these lines change the item into a mapped Object item.
            IsMappedObject = true;
            Type = ParameterType.Object;
            // Without an Address entry for Object, indices are shown as four hex digits, a colon
            // and two hex digits, with a trailing h.
            Format = formats != null && formats.TryGetValue(Type, out var format) ? format : "{0:X4}:{1:X2}h";
            // -1 is given as the fallback value, so object rows without Pr columns get -1 here.
            PrIndex = dataRow.GetFieldContent<int>("PrIndex", -1);
            PrSubIndex = dataRow.GetFieldContent<int>("PrSubIndex", -1);
            ECIndex = dataRow.GetFieldsContent<int>("ECIndex");
            ECSubIndex = dataRow.GetFieldsContent<int>("ECSubIndex");

            // Unlike Pr items, the data type and byte size come from the row.
            DataType = dataRow.GetFieldContent<EC_DataType>("Type");
            DataLength = dataRow.GetFieldContent<int>("Size");
        }
        /// <summary>
        /// 克隆
        /// </summary>
        /// <param name="axes"></param>
        /// <returns></returns>
        public new EtherCATParameterConfigItem[] Reproduce(params int[] axes)
        {
            // This method hides the base method rather than overriding it, so only a call made
            // through the EtherCATParameterConfigItem type applies the per-axis offset below.
            var reproduceItems = new List<EtherCATParameterConfigItem>();
            foreach (int axis in axes)
            {
                EtherCATParameterConfigItem paramConfig = (EtherCATParameterConfigItem)Activator.CreateInstance(GetType());
                foreach (var prop in GetType().GetProperties()
                    .Where(p => p.GetMethod != null && p.SetMethod != null))
                {
                    prop.SetValue(paramConfig, prop.GetValue(this));
                }
                paramConfig.Axis = axis;
                // The offset is added to the template's own ECIndex, not to the copied value; for
                // example, 0x6040 for axis 1 becomes 0x6840.
                paramConfig.ECIndex = axis * 0x800 + ECIndex;
                reproduceItems.Add(paramConfig);
            }
            return reproduceItems.ToArray();
        }
    }

    /// <summary>
    /// 驱动参数配置类
    /// </summary>
    public class ParameterConfig : AbstractBaseConfig, IParameterConfig
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="model"></param>
        public ParameterConfig(DriveConfigItem model) : base(model, "Parameter", "ObjectDictionary")
        {

        }
        /// <summary>
        /// 分类
        /// </summary>
        public Dictionary<byte, Category[]> PrCategories { get; private set; }
        /// <summary>
        /// 分类
        /// </summary>
        public Dictionary<byte, Category[]> EcCategories { get; private set; }
        /// <summary>
        /// 参数信息
        /// </summary>
        public ParameterConfigItem[] PrConfigs { get; private set; }
        /// <summary>
        /// 对象字典信息
        /// </summary>
        public EtherCATParameterConfigItem[] EcConfigs { get; private set; }
        /// <summary>
        /// 信息额外条件
        /// </summary>
        public Dictionary<int, string> ExtraConditions { get; private set; }
        /// <summary>
        /// 格式
        /// </summary>
        public Dictionary<ParameterType, string> Formats { get; private set; }
        /// <summary>
        /// 提取
        /// </summary>
        /// <param name="dataSet"></param>
        public override void Extract(DataSet dataSet)
        {
            // Formats must be filled first, because the two builders below pass it to the item
            // constructors.
            Formats = InitAddresses(dataSet.Tables["Address"]);
            PrConfigs = InitParameterInfos(dataSet.Tables["Info"], dataSet.Tables["Description"], dataSet.Tables["ExtraDescription"]);
            EcConfigs = InitObjectInfos(dataSet.Tables["Info_EC"], dataSet.Tables["Description_EC"]);
            ExtraConditions = InitExtraConditions(dataSet.Tables["ExtraDescriptionCondition"]);
            PrCategories = InitCategories(dataSet.Tables["Category"]);
            // Object categories are built from the Pr items and the EtherCAT items together, so
            // this line must run after both arrays are set.
            EcCategories = InitECCategories(PrConfigs.Concat(EcConfigs));
        }
        /// <summary>
        /// 初始化地址信息
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        private Dictionary<ParameterType, string> InitAddresses(DataTable dataTable)
        {
            // A null table gives an empty map, and a later row with the same Type replaces an
            // earlier one.
            var formats = new Dictionary<ParameterType, string>();
            for (int i = 0; dataTable != null && i < dataTable.Rows.Count; i++)
            {
                var type = dataTable.Rows[i].GetFieldContent<ParameterType>("Type");
                var format = dataTable.Rows[i].GetFieldContent<string>("Format");
                formats[type] = format;
            }
            return formats;
        }
        /// <summary>
        /// 初始化参数信息
        /// </summary>
        /// <param name="infoTable"></param>
        /// <param name="descriptionTable"></param>
        /// <param name="extraDescriptionTable"></param>
        /// <returns></returns>
        private ParameterConfigItem[] InitParameterInfos(DataTable infoTable, DataTable descriptionTable, DataTable extraDescriptionTable)
        {
            // Pr items get computed object addresses only when the drive communicates over
            // EtherCAT.
            bool isMappedObject = DriveModel.Comm.Type == CommType.EtherCAT;
            var dic_params = new Dictionary<(int, int), ParameterConfigItem[]>();
            for (int i = 0; infoTable != null && i < infoTable.Rows.Count; i++)
            {
                var dataRow = infoTable.Rows[i];
                // Items are keyed by the pair of PrIndex and PrSubIndex, so a later row with the
                // same pair replaces the earlier row's copies.
                var prIndex = dataRow.GetFieldContent<int>("PrIndex");
                var prSubIndex = dataRow.GetFieldContent<int>("PrSubIndex");
                var axes = this.GetActualAxes(dataRow.GetFieldContent<string>("Axis"));
                if (!dataRow.GetFieldContent<bool>("Enabled", true)) continue;
                // One template is built from the row and then copied once for each axis the row
                // names.
                var pcs = new ParameterConfigItem(dataRow, isMappedObject, Formats).Reproduce(axes);
                dic_params[(prIndex, prSubIndex)] = pcs;
            }
            for (int i = 0; descriptionTable != null && i < descriptionTable.Rows.Count; i++)
            {
                var desRow = descriptionTable.Rows[i];
                var prIndex = desRow.GetFieldContent<int>("PrIndex");
                var prSubIndex = desRow.GetFieldContent<int>("PrSubIndex");
                // Description rows for pairs with no item, including pairs whose row was disabled,
                // are skipped.
                if (!dic_params.TryGetValue((prIndex, prSubIndex), out var pc)) continue;
                // Windows line breaks become \n.
                var description = desRow.GetFieldContent<string>("Description").Replace("\r\n", "\n");
                var inputs = this.GetInputStrs(desRow.GetFieldContent<string>("Inputs"));
                // Each copy gets its own new array, so a later SetExtraDescription on one axis
                // does not reach the other copies.
                Array.ForEach(pc, p => p.Descriptions = new[] { description });
                Array.ForEach(pc, p => p.Inputs = inputs.ToArray());
            }
            for (int j = 0; extraDescriptionTable != null && j < extraDescriptionTable.Rows.Count; j++)
            {
                var desRow = extraDescriptionTable.Rows[j];
                var prIndex = desRow.GetFieldContent<int>("PrIndex");
                var prSubIndex = desRow.GetFieldContent<int>("PrSubIndex");
                if (!dic_params.TryGetValue((prIndex, prSubIndex), out var pc)) continue;
                // Every copy receives the row, and SetExtraDescription keeps it only for the copy
                // with the matching axis.
                Array.ForEach(pc, p => p.SetExtraDescription(desRow));
            }
            // All copies are flattened and sorted by PrIndex, then PrSubIndex, then Axis.
            return dic_params.SelectMany(p => p.Value).OrderBy(p => p.PrIndex).ThenBy(p => p.PrSubIndex).ThenBy(p => p.Axis).ToArray();
        }
        /// <summary>
        /// 初始化驱动对象信息
        /// </summary>
        /// <param name="infoTable"></param>
        /// <param name="descriptionTable"></param>
        /// <returns></returns>
        internal EtherCATParameterConfigItem[] InitObjectInfos(DataTable infoTable, DataTable descriptionTable)
        {
            var dic_params = new Dictionary<(int, int), EtherCATParameterConfigItem[]>();
            for (int i = 0; infoTable != null && i < infoTable.Rows.Count; i++)
            {
                var dataRow = infoTable.Rows[i];
                var ecIndex = dataRow.GetFieldContent<int>("ECIndex");
                var ecSubIndex = dataRow.GetFieldContent<int>("ECSubIndex");
                if (!dataRow.GetFieldContent<bool>("Enabled", true)) continue;
                // The key uses the row's unshifted ECIndex, while the stored copies carry the
                // per-axis offset added by Reproduce.
                dic_params[(ecIndex, ecSubIndex)] = new EtherCATParameterConfigItem(dataRow, Formats).Reproduce(this.GetActualAxes(dataRow.GetFieldContent<string>("Axis")));
            }
            for (int i = 0; descriptionTable != null && i < descriptionTable.Rows.Count; i++)
            {
                var desRow = descriptionTable.Rows[i];
                var ecIndex = desRow.GetFieldContent<int>("ECIndex");
                var ecSubIndex = desRow.GetFieldContent<int>("ECSubIndex");
                if (!dic_params.TryGetValue((ecIndex, ecSubIndex), out var pc)) continue;
                var description = desRow.GetFieldContent<string>("Description").Replace("\r\n", "\n");
                var inputs = this.GetInputStrs(desRow.GetFieldContent<string>("Inputs"));
                Array.ForEach(pc, p => p.Descriptions = new[] { description });
                Array.ForEach(pc, p => p.Inputs = inputs.ToArray());
            }
            // Sorting uses the shifted ECIndex, so each axis's objects form their own block; for
            // example, axis 0's 0x6040 comes before axis 1's 0x6840.
            return dic_params.SelectMany(p => p.Value).OrderBy(p => p.ECIndex).ThenBy(p => p.ECSubIndex).ToArray();
        }
        /// <summary>
        /// 初始化额外条件
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        private Dictionary<int, string> InitExtraConditions(DataTable dataTable)
        {
            var dic_conditions = new Dictionary<int, string>();
            // A later row with the same Index replaces the earlier condition.
            foreach (DataRow row in dataTable.Rows)
            {
                dic_conditions[row.GetFieldContent<int>("Index")] = row.GetFieldContent<string>("Condition");
            }
            return dic_conditions;
        }
        /// <summary>
        /// 初始化分类
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        private Dictionary<byte, Category[]> InitCategories(DataTable dataTable)
        {
            // Any failure while reading, such as a Category entry that int.Parse rejects, returns
            // an empty map instead of partial results.
            try
            {
                var dic_categories = new Dictionary<byte, List<Category>>();
                foreach (var row in dataTable.Select())
                {
                    var index = row.GetFieldContent<int>("Index");
                    var name = row.GetFieldContent<string>("Name");
                    // The Category cell is a comma list of numbers, so "1,2,5" becomes [1, 2, 5].
                    var prIndices = Array.ConvertAll(row.GetFieldContent<string>("Category").Split(','), int.Parse);
                    var axes = GetActualAxes(row.GetFieldContent<string>("Axis"));
                    // Each axis gets its own Category object, keyed by the axis cast to byte.
                    foreach (byte axis in axes.Select(p=>(byte)p))
                    {
                        if (!dic_categories.ContainsKey(axis))
                        {
                            dic_categories[axis] = new List<Category>();
                        }
                        dic_categories[axis].Add(new Category
                        {
                            Axis = axis,
                            Index = index,
                            Name = name,
                            PrIndexes = prIndices.ToArray(),
                        });
                    }
                }
                return dic_categories.ToDictionary(p => p.Key, p => p.Value.ToArray());
            }
            catch (Exception)
            {
                return new Dictionary<byte, Category[]>();
            }
        }
        /// <summary>
        /// 初始化分类
        /// </summary>
        /// <param name="paramConfigs"></param>
        private Dictionary<byte, Category[]> InitECCategories(IEnumerable<ParameterConfigItem> paramConfigs)
        {
            // Items are grouped by axis. For each axis, slot 0 holds an "All" category with Index
            // -1 and the distinct ECIndex values, and the block tree follows it.
            return paramConfigs.GroupBy(p => p.Axis)
                .ToDictionary(p => (byte)p.Key, p =>
                {
                    // The first level groups items by 0x1000 block and the second level by 0x100
                    // block. For example, 0x3805 falls under "3000h" and then under "3800h".
                    var subs = InitECCategories(p.Key, p,
                      q => q.ECIndex & 0xF000,
                      q => q.ECIndex & 0xFF00);
                    // There is one more slot than the number of block categories, for the leading
                    // "All" entry.
                    var categories = new Category[subs.Length + 1];
                    categories[0] = new Category
                    {
                        Axis = p.Key,
                        Index = -1,
                        Name = "All",
                        PrIndexes = p.Select(q => q.ECIndex).Distinct().ToArray(),
                    };
                    // The block categories fill the array from slot 1 onward, after "All".
                    Array.Copy(subs, 0, categories, 1, subs.Length);
                    return categories;
                });
        }
        /// <summary>
        /// 初始化分类
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="paramConfigs"></param>
        /// <param name="keySelectors"></param>
        /// <returns></returns>
        private Category[] InitECCategories(int axis, IEnumerable<ParameterConfigItem> paramConfigs, params Func<ParameterConfigItem, int>[] keySelectors)
        {
            // The recursion ends when no selectors remain, so the deepest categories have null
            // SubCategorys.
            if (keySelectors == null || keySelectors.Length == 0) return null;
            // Each level groups by the first selector and passes the remaining selectors down. The
            // name is the key in upper-case hex plus h, so 0x6000 gives "6000h". PrIndexes keeps
            // the ECIndex of every item in the group, without removing duplicates.
            return paramConfigs.GroupBy(keySelectors[0]).Select(p => new Category
            {
                Axis = axis,
                Index = p.Key,
                Name = Convert.ToString(p.Key, 16).ToUpper() + "h",
                PrIndexes = p.Select(k => k.ECIndex).ToArray(),
                SubCategorys = InitECCategories(axis, p, keySelectors.Skip(1).ToArray()),
            }).ToArray();
        }
        /// <summary>
        /// 获取实际轴
        /// </summary>
        /// <param name="cell_axis"></param>
        /// <returns></returns>
        private int[] GetActualAxes(string cell_axis)
        {
            // The cell is a comma list of axis numbers. When the drive model is known, only axes
            // below its AllAxisNum are kept, in ascending order and without duplicates; for
            // example, "3,1,0" with two axes gives [0, 1]. Otherwise the list is kept as parsed.
            int[] axes = Array.ConvertAll(cell_axis.Split(','), int.Parse);
            var driveModel = DriveConfig.GetDriveModel(DriveModelStr);
            if (driveModel != null)
            {
                axes = Enumerable.Range(0, driveModel.AllAxisNum).Intersect(axes).ToArray();
            }
            return axes;
        }

        /// <summary>
        /// 获取选型字符串
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private string[] GetInputStrs(string content)
        {
            // Each option starts with a line of the form number:text. Full-width colons count as
            // colons, and a line that does not start such an entry is joined without a separator
            // to the entry before it. Lines before the first entry are dropped. For example,
            // "0:Off\n1:On\nmore" gives ["0:Off", "1:Onmore"].
            var strs = new Stack<string>();
            foreach (var str in content.Replace("：", ":").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = str.Split(':');
                // The line needs at least one colon, and the text before the first colon must
                // parse as an int, so "-1:x" also starts an entry.
                if (pair.Length >= 2 && int.TryParse(pair[0], out _))
                {
                    strs.Push(str);
                }
                else if (strs.Count > 0)
                {
                    strs.Push(strs.Pop() + str);
                }
            }
            // A stack enumerates its newest entry first, so reversing it gives the entries in
            // input order.
            return strs.Reverse().ToArray();
        }

    }
    /// <summary>
    /// 参数分类
    /// </summary>
    public class Category
    {
        /// <summary>
        /// 轴
        /// </summary>
        public int Axis { get; set; }
        /// <summary>
        /// 索引
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 参数编号
        /// </summary>
        public int[] PrIndexes { get; set; }
        /// <summary>
        /// 子分类
        /// </summary>
        public Category[] SubCategorys { get; set; }
    }


}
