/*
 * Loads motor option tables from a DataSet into static lookup lists, then resolves motor model
 * strings into cached MotorConfigItem objects built from one entry of each list. Extract fills the
 * supplier list first, then the other option lists, then reads the Info table, and each Info row
 * is resolved through TryGetModel. GetModel and TryGetModel share the MotorModels cache, keyed by
 * the model string, and both add to it when no entry matches. On a cache miss, unknown option
 * codes are added to their lists as placeholder entries; unknown encoder codes are not added, and
 * the lookup fails instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Config
{
	/// <summary>
	/// 电机配置
	/// </summary>
	public class MotorConfig : AbstractBaseConfig
	{
		/// <summary>
		/// 电机型号查找集
		/// </summary>
		public static Dictionary<string, MotorConfigItem> MotorModels { get; private set; } = new Dictionary<string, MotorConfigItem>();
		/// <summary>
		/// 静态构造函数
		/// </summary>
		static MotorConfig()
		{
			// Runs once, before any static member is first used. Static property initializers run
			// before this body, so MotorModels already exists when Analyse is called.
			new MotorConfig().Analyse();
		}

		/// <summary>
		/// The constructor is private, so the static constructor creates the only instance. Null
		/// and "Motor" are passed to the base class.
		/// </summary>
		private MotorConfig() : base(null, new string[] { "Motor" })
		{
		}

		/// <summary>
		/// 电机供应商配置项集合
		/// </summary>
		public static List<SupplierConfigItem> SupplierConfigs { get; private set; }
		/// <summary>
		/// 电机惯量配置项集合
		/// </summary>
		public static List<InertiaConfigItem> InertiaConfigs { get; private set; }
		/// <summary>
		/// 电机功率配置项集合
		/// </summary>
		public static List<BaseConfigItem> PowerConfigs { get; private set; }
		/// <summary>
		/// 电机电压配置项集合
		/// </summary>
		public static List<BaseConfigItem> VoltageConfigs { get; private set; }
		/// <summary>
		/// 电机编码器配置项集合
		/// </summary>
		public static List<EncoderConfigItem> EncoderConfigs { get; private set; }
		/// <summary>
		/// 电机绕线方式配置项集合
		/// </summary>
		public static List<SequenceConfigItem> SequenceConfigs { get; private set; }
		/// <summary>
		/// 电机结构配置项集合
		/// </summary>
		public static List<BaseConfigItem> StructureConfigs { get; private set; }
		/// <summary>
		/// 新的电机配置项
		/// </summary>
		/// <param name="inertia">惯量</param>
		/// <param name="power">功率</param>
		/// <param name="voltage">电压</param>
		/// <param name="encoder">编码器</param>
		/// <param name="sequence">绕组</param>
		/// <param name="structure">结构</param>
		/// <returns></returns>
		public static MotorConfigItem GetModel(InertiaConfigItem inertia, BaseConfigItem power, BaseConfigItem voltage, EncoderConfigItem encoder, SequenceConfigItem sequence, BaseConfigItem structure)
		{
			// Matches an item only when all six parts are the same objects under ==. The codes
			// inside those objects are not compared.
			var item = MotorConfig.MotorModels.Values.FirstOrDefault(p => p.Inertia == inertia && p.Power == power && p.Voltage == voltage && p.Encoder == encoder && p.Sequence == sequence && p.Structure == structure);
			if (item == null)
			{
				// Builds a new item and stores it under its WiseModel. Any earlier entry with the
				// same key is replaced.
				MotorConfig.MotorModels[(item = new MotorConfigItem(inertia, power, voltage, encoder, sequence, structure)).WiseModel] = item;
			}
			return item;
		}
		/// <summary>
		/// 尝试查找已经加过的电机
		/// </summary>
		/// <param name="wiseModel">电机型号</param>
		/// <param name="result">电机结果</param>
		/// <returns></returns>
		public static bool TryGetModel(string wiseModel, out MotorConfigItem result)
		{
			// Six groups of non-whitespace characters, sized 4, 2, 1, 1, 1 and 1, so a match needs
			// ten characters in a row. For example, "ABCD12XYZW" splits into "ABCD", "12", "X",
			// "Y", "Z" and "W".
			Regex regex = new Regex(@"(\S{4})(\S{2})(\S{1})(\S{1})(\S{1})(\S{1})");
			if (string.IsNullOrEmpty(wiseModel) || !regex.IsMatch(wiseModel))
			{
				result = null;
				return false;
			}
			else if (MotorConfig.MotorModels.TryGetValue(wiseModel.ToUpper(), out result))
			{
				return true;
			}
			else
			{
				// Only the first match is used. Its groups feed the lookups below in the same
				// order that WiseModel concatenates them.
				var match = regex.Matches(wiseModel.ToUpper())[0];
				var inertia = MotorConfig.GetBaseConfigItem(InertiaConfigs, match.Groups[1].Value);
				// The supplier comes from the inertia entry. It scopes the sequence lookup, so the
				// same sequence code can mean different entries for different suppliers.
				var supplier = inertia.Supplier;
				var power = MotorConfig.GetBaseConfigItem(MotorConfig.PowerConfigs, match.Groups[2].Value);
				var voltage = MotorConfig.GetBaseConfigItem(MotorConfig.VoltageConfigs, match.Groups[3].Value);
				var encoder = MotorConfig.GetEncoderConfigItem(MotorConfig.EncoderConfigs, match.Groups[4].Value);
				// The encoder is the one part that must already exist in the Encoder table. An
				// unknown encoder code rejects the model, and nothing is cached.
				if (encoder == null)
				{
					result = null;
					return false;
				}
				var sequence = MotorConfig.GetBaseConfigItem(supplier, MotorConfig.SequenceConfigs, match.Groups[5].Value);
				var structure = MotorConfig.GetBaseConfigItem(MotorConfig.StructureConfigs, match.Groups[6].Value);
				result = new MotorConfigItem(inertia, power, voltage, encoder, sequence, structure);
				// Stored under WiseModel, which is rebuilt from the found codes. For "abcd12xyzw",
				// that key is "ABCD12XYZW".
				MotorConfig.MotorModels[result.WiseModel] = result;
				return true;
			}
		}
		/// <summary>
		/// Find-or-create: when no entry has the code, a placeholder whose Description equals its
		/// Code is appended to the shared static list. The list must already be loaded, because
		/// InitConfigs yields null for a missing table.
		/// </summary>
		private static T GetBaseConfigItem<T>(List<T> items, string code) where T : BaseConfigItem, new()
		{
			var item = items.FirstOrDefault(p => p.Code == code);
			if (item == null)
			{
				items.Add(item = new T()
				{
					Code = code,
					Description = code,
				});
			}
			return item;
		}
		/// <summary>
		/// Same as the overload above, but an entry matches only when its supplier also matches,
		/// and a new entry carries that supplier.
		/// </summary>
		private static T GetBaseConfigItem<T>(SupplierConfigItem supplier, List<T> items, string code) where T : BaseConfigItem, ISupplierConfigItem, new()
		{
			var item = items.FirstOrDefault(p => p.Supplier == supplier && p.Code == code);
			if (item == null)
			{
				items.Add(item = new T()
				{
					Supplier = supplier,
					Code = code,
					Description = code,
				});
			}
			return item;
		}
		/// <summary>
		/// Unlike the other lookups, this one never adds an entry. A miss returns null.
		/// </summary>
		private static EncoderConfigItem GetEncoderConfigItem(List<EncoderConfigItem> items, string code)
		{
			return items.FirstOrDefault(p => p.Code == code);
		}

		/// <summary>
		/// 加载配置
		/// </summary>
		/// <param name="dataSet"></param>
		public override void Extract(DataSet dataSet)
		{
			// Suppliers must load first, because Parse resolves the supplier of every other
			// supplier-linked row against this list.
			MotorConfig.SupplierConfigs = this.InitConfigs<SupplierConfigItem>(dataSet.Tables["Supplier"]);
			MotorConfig.InertiaConfigs = this.InitConfigs<InertiaConfigItem>(dataSet.Tables["Inertia"]);
			MotorConfig.PowerConfigs = this.InitConfigs<BaseConfigItem>(dataSet.Tables["Power"]);
			MotorConfig.VoltageConfigs = this.InitConfigs<BaseConfigItem>(dataSet.Tables["Voltage"]);
			MotorConfig.EncoderConfigs = this.InitConfigs<EncoderConfigItem>(dataSet.Tables["Encoder"]);
			MotorConfig.SequenceConfigs = this.InitConfigs<SequenceConfigItem>(dataSet.Tables["Sequence"]);
			MotorConfig.StructureConfigs = this.InitConfigs<BaseConfigItem>(dataSet.Tables["Structure"]);
			// Info is read last, because TryGetModel relies on every option list being assigned.
			this.InitMotorInfo(dataSet.Tables["Info"]);
		}
		private List<T> InitConfigs<T>(DataTable dataTable) where T : BaseConfigItem, new()
		{
			// A missing table gives a null list, not an empty one. Select() with no filter returns
			// every row.
			return dataTable == null ? null : dataTable.Select().Select(row => this.Parse<T>(row)).ToList();
		}
		private T Parse<T>(DataRow row) where T : BaseConfigItem, new()
		{
			// Codes are upper-cased here so that they compare equal to the upper-cased model
			// strings in TryGetModel.
			var item = new T()
			{
				Code = DataTableHelper.GetFieldContent<string>(row, "Code").ToUpper(),
				Description = DataTableHelper.GetFieldContent<string>(row, "Description"),
			};
			if (item is ISupplierConfigItem spItem)
			{
				var supplierCode = DataTableHelper.GetFieldContent<string>(row, "Supplier_Code");
				// Supplier codes are matched ignoring case. If no supplier matches, the value is
				// null.
				spItem.Supplier = MotorConfig.SupplierConfigs.FirstOrDefault(p => string.Equals(p.Code, supplierCode, StringComparison.OrdinalIgnoreCase));
			}
			if (item is EncoderConfigItem eItem)
			{
				// The Encoder value falls back to 0 when the helper finds nothing.
				eItem.Encoder = DataTableHelper.GetFieldContent<int>(row, "Encoder", 0);
			}

			return item;
		}

		private void InitMotorInfo(DataTable dataTable)
		{
			foreach (DataRow row in dataTable.Select())
			{
				// Rows whose wise_sn does not resolve are skipped without error. When two rows
				// resolve to the same model, the later row's values overwrite the earlier row's.
				if (MotorConfig.TryGetModel(DataTableHelper.GetFieldContent<string>(row, "wise_sn"), out var motor))
				{
					motor.Id = DataTableHelper.GetFieldContent<string>(row, "id");
					motor.SupplyModel = DataTableHelper.GetFieldContent<string>(row, "supply_sn").ToUpper();
					motor.MaterialCode = DataTableHelper.GetFieldContent<string>(row, "material_code");
					motor.Parameter = new MotorParameter()
					{
						MaxSpeedx1_2 = ushort.Parse(DataTableHelper.GetFieldContent<string>(row, "maxSpeedx1_2")),
						Current = ushort.Parse(DataTableHelper.GetFieldContent<string>(row, "current")),
						Torque = ushort.Parse(DataTableHelper.GetFieldContent<string>(row, "torque")),
						MaxTorque = ushort.Parse(DataTableHelper.GetFieldContent<string>(row, "maxTorque")),
						Inertia = ushort.Parse(DataTableHelper.GetFieldContent<string>(row, "inertia")),
						Bemf = ushort.Parse(DataTableHelper.GetFieldContent<string>(row, "bemf")),
						Resistance = ushort.Parse(DataTableHelper.GetFieldContent<string>(row, "resistance")),
						Inductance = ushort.Parse(DataTableHelper.GetFieldContent<string>(row, "inductance")),
						PolsePairs = byte.Parse(DataTableHelper.GetFieldContent<string>(row, "polsePairs")),
						Angle = ushort.Parse(DataTableHelper.GetFieldContent<string>(row, "angle")),
						SetSpeed = ushort.Parse(DataTableHelper.GetFieldContent<string>(row, "setSpeed")),
						HotTimeConstant = ushort.Parse(DataTableHelper.GetFieldContent<string>(row, "hotTimeConstant")),
						SpeedSchemeIds = DataTableHelper.GetFieldContents<string>(row, ',', "SpeedSchemes"),
						TorqueSchemeIds = DataTableHelper.GetFieldContents<string>(row, ',', "TorqueSchemes"),
						RigiditySchemeIds = DataTableHelper.GetFieldContents<string>(row, ',', "RigiditySchemes"),
						Remark = DataTableHelper.GetFieldContent<string>(row, "Remark")
					};
				}
			}
		}
	}

	/// <summary>
	/// 电机配置项
	/// </summary>
	public class MotorConfigItem : IId
	{
		/// <summary>
		/// 索引
		/// </summary>
		public string Id { get; internal set; }
		/// <summary>
		/// 唯一确定的型号
		/// </summary>
		public string WiseModel { get; }
		/// <summary>
		/// 实际的型号
		/// </summary>
		public string SupplyModel { get; internal set; }
		/// <summary>
		/// Set only from the Info table. It stays null for models resolved without an Info row.
		/// </summary>
		public string MaterialCode { get; internal set; }
		/// <summary>
		/// 供应商配置项
		/// </summary>
		public SupplierConfigItem Supplier { get => this.Inertia?.Supplier; }
		/// <summary>
		/// 转子惯量配置项
		/// </summary>
		public InertiaConfigItem Inertia { get; }
		/// <summary>
		/// 功率配置项
		/// </summary>
		public BaseConfigItem Power { get; }
		/// <summary>
		/// 输入电压配置项
		/// </summary>
		public BaseConfigItem Voltage { get; }
		/// <summary>
		/// 编码器配置项
		/// </summary>
		public EncoderConfigItem Encoder { get; }
		/// <summary>
		/// 绕组方式配置项
		/// </summary>
		public SequenceConfigItem Sequence { get; }
		/// <summary>
		/// 结构配置项
		/// </summary>
		public BaseConfigItem Structure { get; }
		/// <summary>
		/// 电机参数
		/// </summary>
		public MotorParameter Parameter { get; internal set; }
		/// <summary>
		/// 实例化
		/// </summary>
		/// <param name="inertia">转子</param>
		/// <param name="power">功率</param>
		/// <param name="voltage">电压</param>
		/// <param name="encoder">编码器</param>
		/// <param name="sequence">绕组</param>
		/// <param name="structure">结构</param>
		public MotorConfigItem(InertiaConfigItem inertia, BaseConfigItem power, BaseConfigItem voltage, EncoderConfigItem encoder, SequenceConfigItem sequence, BaseConfigItem structure)
		{
			// All six parts are required, because WiseModel below reads the Code of each one.
			this.Inertia = inertia ?? throw new ArgumentNullException("inertia");
			this.Power = power ?? throw new ArgumentNullException("power");
			this.Voltage = voltage ?? throw new ArgumentNullException("voltage");
			this.Encoder = encoder ?? throw new ArgumentNullException("encoder");
			this.Sequence = sequence ?? throw new ArgumentNullException("sequence");
			this.Structure = structure ?? throw new ArgumentNullException("structure");
			// Concatenates the six codes in fixed order. For example, "ABCD", "12", "X", "Y", "Z"
			// and "W" give "ABCD12XYZW", the same string that TryGetModel splits.
			this.WiseModel = string.Format("{0}{1}{2}{3}{4}{5}", this.Inertia.Code, this.Power.Code, this.Voltage.Code, this.Encoder.Code, this.Sequence.Code, this.Structure.Code);
			// SupplyModel starts equal to WiseModel, until an Info row replaces it with supply_sn.
			this.SupplyModel = this.WiseModel;
		}
	}

	/// <summary>
	/// 供应商配置项
	/// </summary>
	public class SupplierConfigItem : BaseConfigItem
	{
		/// <summary>
		/// 密码
		/// </summary>
		public string Password { get => SupplierConfigItem.GetPassword(this.Code); }

		/// <summary>
		/// Renders as Description(Code). For example, Description "Acme" with Code "AB" gives
		/// "Acme(AB)".
		/// </summary>
		public override string ToString() => string.Format("{0}({1})", this.Description, this.Code);
		/// <summary>
		/// 根据心供应商代码获取密码
		/// </summary>
		/// <param name="code">代码</param>
		/// <returns></returns>
		public static string GetPassword(string code = null)
		{
			// Prefixes the code with "Supplier" before encoding. A null code leaves just the
			// prefix, because interpolating null inserts nothing.
			var buffer = Encoding.UTF8.GetBytes($"Supplier{code}");
			return Util.GetMD5(buffer);
		}
	}
}
