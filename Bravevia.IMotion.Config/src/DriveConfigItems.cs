/*
 * Models a drive product's options as typed config items and builds a resolved DriveConfigItem
 * from a model string. A ModelConfigItem holds per-category option arrays and two format strings
 * with placeholders such as {A:1} or {-S:3}. Filter has GetPatternString turn OriginalFormat into
 * an anchored regex plus the letter order of its groups. It then matches the input, maps each
 * captured code back to an option and passes the choices to NewDriverModelConfigItem, while
 * ConvertModelString renders DisplayFormat from the same choices. Filter may append new
 * specification codes to SpecificationOptions, so that array can grow across calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Config
{
	/// <summary>
	/// Resolved configuration of one drive model, with one chosen option per category. ServoAxisNum
	/// reads ServoAxis.AxisNum, so ServoAxis must be set before it is read. AllAxisNum adds one
	/// when a CommonAxis is present, whatever that axis's own AxisNum is; for example, two servo
	/// axes plus a common axis give 3.
	/// </summary>
	public class DriveConfigItem : IId
	{
		/// <summary>
		/// 默认配置
		/// </summary>
		public static readonly DriveConfigItem Default;
		/// <summary>
		/// 配置索引
		/// </summary>
		public string Id { get; set; }
		/// <summary>
		/// Full model string the item was built from; Filter sets it to the exact input string
		/// after a successful match.
		/// </summary>
		public string OriginalModel { get; set; }
		/// <summary>
		/// Rendered from the model's DisplayFormat. When rendering fails or the format has no
		/// placeholders, Filter falls back to the original string, while NewDriverModelConfigItem
		/// falls back to an empty string.
		/// </summary>
		public string DisplayedModel { get; set; }
		/// <summary>
		/// 名称
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// 描述
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// 型号信息
		/// </summary>
		public ModelConfigItem Model { get; set; }
		/// <summary>
		/// 轴组
		/// </summary>
		public AxisGroupConfigItem AxisGroup { get; set; }
		/// <summary>
		/// 系列信息
		/// </summary>
		public SeriesConfigItem Series { get; set; }
		/// <summary>
		/// 伺服轴
		/// </summary>
		public AxisConfigItem ServoAxis { get; set; }
		/// <summary>
		/// 公共轴
		/// </summary>
		public AxisConfigItem CommonAxis { get; set; }
		/// <summary>
		/// 功率配置
		/// </summary>
		public PowerConfigItem[] Powers { get; set; }
		/// <summary>
		/// 输入电压
		/// </summary>
		public VoltageConfigItem Voltage { get; set; }
		/// <summary>
		/// 电阻配置
		/// </summary>
		public ResistanceConfigItem Resistance { get; set; }
		/// <summary>
		/// 通讯类型
		/// </summary>
		public CommConfigItem Comm { get; set; }
		/// <summary>
		/// 编码器
		/// </summary>
		public BaseConfigItem Encoder { get; set; }
		/// <summary>
		/// 电机类型
		/// </summary>
		public BaseConfigItem Motor { get; set; }
		/// <summary>
		/// 规格
		/// </summary>
		public BaseConfigItem Specification { get; set; }
		/// <summary>
		/// 伺服轴数
		/// </summary>
		public int ServoAxisNum { get => this.ServoAxis.AxisNum; }
		/// <summary>
		/// 全轴数
		/// </summary>
		public int AllAxisNum { get => this.ServoAxisNum + (this.CommonAxis == null ? 0 : 1); }
		/// <summary>
		/// 正常工作模块
		/// </summary>
		public string[] NormalModules { get; set; }
		/// <summary>
		/// 引导工作模块
		/// </summary>
		public string[] BootModules { get; set; }
		/// <summary>
		/// URCH图
		/// </summary>
		public ReadOnlyDictionary<RegisterItem, (byte usage, byte readable, byte writable)> Register { get; internal set; }
		/// <summary>
		/// Builds the shared Default once: one servo axis, no common axis and one empty power, so
		/// ServoAxisNum and AllAxisNum are both 1. Id, AxisGroup, Resistance, Specification and
		/// Register stay null.
		/// </summary>
		static DriveConfigItem()
		{
			var item = new DriveConfigItem()
			{
				OriginalModel = "默认型号",
				DisplayedModel = "默认型号",
				Name = string.Empty,
				Description = string.Empty,
				Model = new ModelConfigItem(),
				Series = new SeriesConfigItem(),
				ServoAxis = new AxisConfigItem() { AxisNum = 1 },
				CommonAxis = null,
				Powers = new PowerConfigItem[] { new PowerConfigItem() },
				Voltage = new VoltageConfigItem(),
				Comm = new CommConfigItem(),
				Encoder = new BaseConfigItem(),
				Motor = new BaseConfigItem(),
			};

			// Default is one shared instance with public setters, so a change to its properties is
			// seen by every holder of it.
			DriveConfigItem.Default = item;
		}
	}
	/// <summary>
	/// 基本信息配置项
	/// </summary>
	public class BaseConfigItem : IId
	{
		/// <summary>
		/// 索引
		/// </summary>
		public string Id { get; internal set; }
		/// <summary>
		/// 代码
		/// </summary>
		public virtual string Code { get; internal set; }
		/// <summary>
		/// 描述
		/// </summary>
		public virtual string Description { get; internal set; }
		/// <summary>
		/// 实例化
		/// </summary>
		public BaseConfigItem() { }
		/// <summary>
		/// 实例化
		/// </summary>
		/// <param name="id">索引</param>
		/// <param name="code">代码</param>
		/// <param name="description">描述</param>
		public BaseConfigItem(string id, string code, string description)
		{
			this.Id = id;
			this.Code = code;
			this.Description = description;
		}
		/// <summary>
		/// Returns Code, which is null until a code is set.
		/// </summary>
		public override string ToString() => this.Code;
	}
	/// <summary>
	/// 轴配置项
	/// </summary>
	public class AxisConfigItem : BaseConfigItem
	{
		/// <summary>
		/// 轴数
		/// </summary>
		public int AxisNum { get; internal set; }
		/// <summary>
		/// 下标
		/// </summary>
		public int[] Index { get; internal set; }
		/// <summary>
		/// 伺服轴
		/// </summary>
		public bool IsServo { get; internal set; }
		/// <summary>
		/// 名称
		/// </summary>
		public string Name { get; internal set; }
		/// <summary>
		/// 父轴Id，逗号分隔
		/// </summary>
		public string FatherIds { get; internal set; }
		/// <summary>
		/// Parent and child axis links. They are get-only, so they start empty and entries are
		/// added to these same list instances rather than replacing them.
		/// </summary>
		public List<AxisConfigItem> Fathers { get; } = new List<AxisConfigItem>();
		public List<AxisConfigItem> Sons { get; } = new List<AxisConfigItem>();
		/// <summary>
		/// 轴支持的模块
		/// </summary>
		public List<AxisModuleConfigItem> Modules { get; } = new List<AxisModuleConfigItem>();
		/// <summary>
		/// 实例化
		/// </summary>
		public AxisConfigItem() : base() { }
	}

	/// <summary>
	/// 系列配置项
	/// </summary>
	public class SeriesConfigItem : BaseConfigItem
	{
		/// <summary>
		/// IsLambda
		/// </summary>
		public bool IsLambda { get => string.Equals(this.Code, "WSLM", StringComparison.OrdinalIgnoreCase); }
		/// <summary>
		/// IsMini
		/// </summary>
		public bool IsMini { get => string.Equals(this.Code, "WSD-M", StringComparison.OrdinalIgnoreCase); }
		/// <summary>
		/// IsWSDS
		/// </summary>
		public bool IsWSDS { get => string.Equals(this.Code, "WSDS", StringComparison.OrdinalIgnoreCase); }
		/// <summary>
		/// IsWSDS1
		/// </summary>
		public bool IsWSDS1 { get => string.Equals(this.Code, "WSD-S1", StringComparison.OrdinalIgnoreCase); }
		/// <summary>
		/// IsB1
		/// </summary>
		public bool IsB1 { get => string.Equals(this.Code, "WSD-B1", StringComparison.OrdinalIgnoreCase); }
		/// <summary>
		/// IsB1L
		/// </summary>
		public bool IsB1L { get => string.Equals(this.Code, "WSD-B1L", StringComparison.OrdinalIgnoreCase); }
		/// <summary>
		/// 是否允许
		/// </summary>
		public bool Enabled { get; internal set; }
		/// <summary>
		/// 系列类型
		/// </summary>
		public SeriesType SeriesType { get; internal set; }
		/// <summary>
		/// 实例化
		/// </summary>
		public SeriesConfigItem() : base() { }
	}
	/// <summary>
	/// 功率配置项
	/// </summary>
	public class PowerConfigItem : BaseConfigItem
	{
		/// <summary>
		/// 额定电流
		/// </summary>
		public double IBase { get; internal set; }
		/// <summary>
		/// 实例化
		/// </summary>
		public PowerConfigItem() : base() { }
	}
	/// <summary>
	/// 电压配置项
	/// </summary>
	public class VoltageConfigItem : BaseConfigItem
	{
		/// <summary>
		/// 实例化
		/// </summary>
		public VoltageConfigItem() : base() { }
	}
	/// <summary>
	/// Ties a series, voltage and power combination to a resistance value. Unlike the other items
	/// it does not derive from BaseConfigItem, so it has no Id, Code or ToString override.
	/// </summary>
	public class ResistanceConfigItem
	{
		/// <summary>
		/// 系列
		/// </summary>
		public SeriesConfigItem Series { get; internal set; }
		/// <summary>
		/// 电压
		/// </summary>
		public VoltageConfigItem Voltage { get; internal set; }
		/// <summary>
		/// 功率
		/// </summary>
		public PowerConfigItem Power { get; internal set; }
		/// <summary>
		/// 阻值
		/// </summary>
		public double Resistance { get; internal set; }
		/// <summary>
		/// 实例化
		/// </summary>
		public ResistanceConfigItem() : base() { }

	}
	/// <summary>
	/// 功能配置项
	/// </summary>
	public class CommConfigItem : BaseConfigItem
	{
		/// <summary>
		/// 功能
		/// </summary>
		public CommType Type { get; internal set; }
		/// <summary>
		/// 实例化
		/// </summary>
		public CommConfigItem() : base() { }

	}
	/// <summary>
	/// 型号配置项
	/// </summary>
	public class ModelConfigItem : BaseConfigItem
	{
		/// <summary>
		/// 型号
		/// </summary>
		public string Name { get; internal set; }
		/// <summary>
		/// 父配置项
		/// </summary>
		public ModelConfigItem Father { get; internal set; }
		/// <summary>
		/// 系列配置项
		/// </summary>
		public SeriesConfigItem Series { get; internal set; }
		/// <summary>
		/// Filter takes the first entry as the default axis, and GetPatternString builds the A
		/// alternation from these codes, so the array must be non-null when Filter runs.
		/// </summary>
		public AxisConfigItem[] ServoAxisConfigs { get; internal set; }
		/// <summary>
		/// Only the first entry is used, by NewDriverModelConfigItem; a null or empty array gives a
		/// drive with no common axis.
		/// </summary>
		public AxisConfigItem[] CommonAxisConfigs { get; internal set; }
		/// <summary>
		/// 功率数目
		/// </summary>
		public int PowerNum { get; internal set; }
		/// <summary>
		/// 功率配置项
		/// </summary>
		public PowerConfigItem[] PowerOptions { get; internal set; }
		/// <summary>
		/// 电压配置项
		/// </summary>
		public VoltageConfigItem[] VoltageOptions { get; internal set; }
		/// <summary>
		/// 通讯类型
		/// </summary>
		public CommConfigItem[] CommOptions { get; internal set; }
		/// <summary>
		/// 编码器配置项
		/// </summary>
		public BaseConfigItem[] EncoderOptions { get; internal set; }
		/// <summary>
		/// 电机配置项
		/// </summary>
		public BaseConfigItem[] MotorOptions { get; internal set; }
		/// <summary>
		/// 规格配置项
		/// </summary>
		public BaseConfigItem[] SpecificationOptions { get; internal set; }
		/// <summary>
		/// 尺寸配置项
		/// </summary>
		public BaseConfigItem[] SizeOptions { get; internal set; }
		/// <summary>
		/// 轴组配置项
		/// </summary>
		public AxisGroupConfigItem[] AxisGroupOptions { get; internal set; }
		/// <summary>
		/// 原始型号格式
		/// </summary>
		public string OriginalFormat { get; internal set; }
		/// <summary>
		/// 显示型号格式
		/// </summary>
		public string DisplayFormat { get; internal set; }

		/// <summary>
		/// Returns (-1, null) when OriginalFormat has no placeholders or the string does not match.
		/// Otherwise it returns the prefix/suffix score from GetPatternString with the built item.
		/// For example, pattern ^AB(1|2)(10|20)(-\d{3})$ with fill-ins A, P, S and input AB210-123
		/// selects axis code 2, power code 10 and specification -123.
		/// </summary>
		public (int index, DriveConfigItem model) Filter(string originalModel)
		{
			// Defaults for categories the format does not mention are the first option of each
			// list, no powers and no specification. These FirstOrDefault calls throw if any of
			// these option arrays is null.
			AxisConfigItem axisConfig = this.ServoAxisConfigs.FirstOrDefault();
			CommConfigItem commConfig = this.CommOptions.FirstOrDefault();
			BaseConfigItem encoderConfig = this.EncoderOptions.FirstOrDefault();
			BaseConfigItem motorConfig = this.MotorOptions.FirstOrDefault();
			List<PowerConfigItem> powers = new List<PowerConfigItem>();
			VoltageConfigItem voltageConfig = this.VoltageOptions.FirstOrDefault();
			BaseConfigItem specificationConfig = null;
			// Short-circuiting keeps the null pattern from a failed GetPatternString away from the
			// Regex constructor.
			if (!this.GetPatternString(out var pattern, out var score, out var fillIns) || !new Regex(pattern).IsMatch(originalModel))
			{
				return (-1, null);
			}
			else
			{
				// The pattern is anchored, so the first match spans the whole string. Group 0 is
				// that whole match and is skipped, so group k pairs with fillIns[k-1].
				var groups = new Regex(pattern).Matches(originalModel)[0].Groups;
				for (int index = 1; index < groups.Count; index++)
				{
					var value = groups[index].Value;
					// For A to M the alternation was built from these same option codes, so each
					// exact, case-sensitive lookup finds the option whose code was captured. When
					// several options share a code, the first one wins.
					switch (fillIns[index - 1])
					{
						case "A":
							axisConfig = this.ServoAxisConfigs.FirstOrDefault(v => { return v.Code == value; });
							break;
						// Each P placeholder appends one power, so powers keeps the order of the P
						// placeholders in the format.
						case "P":
							powers.Add(this.PowerOptions.FirstOrDefault(v => { return v.Code == value; }));
							break;
						case "V":
							voltageConfig = this.VoltageOptions.FirstOrDefault(v => { return v.Code == value; });
							break;
						case "C":
							commConfig = this.CommOptions.FirstOrDefault(v => { return v.Code == value; });
							break;
						case "E":
							encoderConfig = this.EncoderOptions.FirstOrDefault(v => { return v.Code == value; });
							break;
						case "M":
							motorConfig = this.MotorOptions.FirstOrDefault(v => { return v.Code == value; });
							break;
						// The S group captures prefix, digits and suffix together, for example
						// -123, and that whole text is the code looked up.
						case "S":
							specificationConfig = this.SpecificationOptions.FirstOrDefault(v => { return v.Code == value; });
							// An unseen specification is appended as a new item whose Code and
							// Description are the captured text, with no Id, so a later call with
							// the same code reuses it. Array.Resize produces a new array, which is
							// why the property is reassigned.
							if (specificationConfig == null)
							{
								var options = this.SpecificationOptions;
								Array.Resize(ref options, options.Length + 1);
								options[options.Length - 1] = specificationConfig = new BaseConfigItem() { Code = value, Description = value };
								this.SpecificationOptions = options;
							}
							break;
					}
				}
				// NewDriverModelConfigItem renders both strings with an empty fallback. They are
				// overwritten here: OriginalModel with the exact input, and DisplayedModel with
				// the input as fallback.
				var item = this.NewDriverModelConfigItem(axisConfig, powers, voltageConfig, commConfig, encoderConfig, motorConfig, specificationConfig);
				item.OriginalModel = originalModel;
				item.DisplayedModel = this.ConvertModelString(this.DisplayFormat, axisConfig, powers, voltageConfig, commConfig, specificationConfig, originalModel);
				// The index element carries the score, not a position.
				return (score, item);
			}
		}

		/// <summary>
		/// Turns OriginalFormat into an anchored regex with one capture group per recognised
		/// placeholder, records the letters in group order in fillIns, and sums every placeholder's
		/// prefix and suffix length into score. A placeholder is {prefix, letter, colon, digit,
		/// suffix}, and the digit keeps only codes of exactly that length. For example,
		/// AB{A:1}{P:2}{-S:3} with axis codes 1, 2 and power codes 10, 20, 300 yields
		/// ^AB(1|2)(10|20)(-\d{3})$, score 1 and fill-ins A, P, S.
		/// </summary>
		private bool GetPatternString(out string pattern, out int score, out List<string> fillIns)
		{
			Regex regex = new Regex(@"\{(\S*?)(\S{1}):(\d{1})(\S*?)\}");
			string str = this.OriginalFormat;
			if (!regex.IsMatch(str))
			{
				score = -1;
				pattern = null;
				fillIns = null;
				return false;
			}
			score = 0;
			// Text outside placeholders is copied into the pattern unchanged, so it is read as
			// regex syntax.
			pattern = str;
			fillIns = new List<string>();
			// Matches come from the untouched format, while each Replace with count 1 rewrites the
			// first placeholder still left in pattern. For the seven letters below, earlier
			// placeholders are already gone and the inserted groups contain no placeholder, so
			// both stay in step.
			var matches = regex.Matches(str);
			foreach (Match match in matches)
			{
				var prefix = match.Groups[1].Value;
				var type = match.Groups[2].Value;
				var length = int.Parse(match.Groups[3].Value);
				var suffix = match.Groups[4].Value;
				switch (type)
				{
					case "A":
						fillIns.Add(type);
						// For A to M the whole placeholder, prefix and suffix included, becomes an
						// alternation of option codes. The prefix and suffix text is therefore
						// absent from the pattern but still counts toward score.
						pattern = regex.Replace(pattern, @"(" + string.Join("|", this.ServoAxisConfigs.Select(p => p.Code).Where(p => p.Length == length)) + @")", 1);
						score += prefix.Length + suffix.Length;
						break;
					case "P":
						fillIns.Add(type);
						pattern = regex.Replace(pattern, @"(" + string.Join("|", this.PowerOptions.Select(p => p.Code).Where(p => p.Length == length)) + @")", 1);
						score += prefix.Length + suffix.Length;
						break;
					case "V":
						fillIns.Add(type);
						pattern = regex.Replace(pattern, @"(" + string.Join("|", this.VoltageOptions.Select(p => p.Code).Where(p => p.Length == length)) + @")", 1);
						score += prefix.Length + suffix.Length;
						break;
					case "C":
						fillIns.Add(type);
						pattern = regex.Replace(pattern, @"(" + string.Join("|", this.CommOptions.Select(p => p.Code).Where(p => p.Length == length)) + @")", 1);
						score += prefix.Length + suffix.Length;
						break;
					case "E":
						fillIns.Add(type);
						pattern = regex.Replace(pattern, @"(" + string.Join("|", this.EncoderOptions.Select(p => p.Code).Where(p => p.Length == length)) + @")", 1);
						score += prefix.Length + suffix.Length;
						break;
					case "M":
						fillIns.Add(type);
						pattern = regex.Replace(pattern, @"(" + string.Join("|", this.MotorOptions.Select(p => p.Code).Where(p => p.Length == length)) + @")", 1);
						score += prefix.Length + suffix.Length;
						break;
					case "S":
						fillIns.Add(type);
						// S keeps prefix and suffix inside the group around exactly length digits,
						// so {-S:3} becomes (-\d{3}). The doubled braces emit the literal
						// quantifier braces.
						pattern = regex.Replace(pattern, string.Format("({1}\\d{{{0}}}{2})", length, prefix, suffix), 1);
						score += prefix.Length + suffix.Length;
						break;
				}
			}
			// Anchoring forces the whole model string to match, which Filter relies on when it
			// reads only the first match.
			pattern = "^" + pattern + "$";
			return true;
		}

		/// <summary>
		/// Replaces placeholders in order with the chosen codes, then trims trailing hyphens.
		/// Returns defStr when the format has no placeholders or any step throws. For example,
		/// {A:1}{P:2}-{S:3} with axis 2, power 10 and no specification renders 210-, which is
		/// trimmed to 210.
		/// </summary>
		private string ConvertModelString(string format, AxisConfigItem servoAxis, IEnumerable<PowerConfigItem> powers, VoltageConfigItem voltage, CommConfigItem comm, BaseConfigItem specification, string defStr)
		{
			try
			{
				Regex regex = new Regex(@"\{(\S*?)(\S{1}):(\d{1})(\S*?)\}");
				if (!regex.IsMatch(format))
				{
					return defStr;
				}
				// Powers are consumed one per P placeholder, in order. More P placeholders than
				// powers make Dequeue throw, and the catch then returns defStr.
				Queue<PowerConfigItem> powerQueue = new Queue<PowerConfigItem>(powers);
				string target = format;
				var matches = regex.Matches(target);
				foreach (Match match in matches)
				{
					var prefix = match.Groups[1].Value;
					var type = match.Groups[2].Value;
					var length = int.Parse(match.Groups[3].Value);
					var suffix = match.Groups[4].Value;
					switch (type)
					{
						case "A":
							// A null choice renders as an empty string, and the placeholder's
							// prefix and suffix are dropped.
							target = regex.Replace(target, servoAxis?.Code ?? string.Empty, 1);
							break;
						case "P":
							target = regex.Replace(target, powerQueue.Dequeue()?.Code ?? string.Empty, 1);
							break;
						case "V":
							target = regex.Replace(target, voltage?.Code ?? string.Empty, 1);
							break;
						case "C":
							target = regex.Replace(target, comm?.Code ?? string.Empty, 1);
							break;
						case "S":
							string spec;
							// A chosen specification renders its own code, which from Filter
							// already holds its prefix and suffix. Without one, a placeholder with
							// a prefix or suffix renders zeros between them, so {-S:3} gives -000;
							// a bare placeholder renders nothing.
							if (specification != null)
							{
								spec = specification.Code;
							}
							else if (!string.IsNullOrEmpty(prefix) || !string.IsNullOrEmpty(suffix))
							{
								spec = prefix + string.Empty.PadRight(length, '0') + suffix;
							}
							else
							{
								spec = string.Empty;
							}
							target = regex.Replace(target, spec, 1);
							break;
					}
				}
				// Removes hyphen separators left at the end when trailing placeholders render
				// empty.
				return target.TrimEnd('-');
			}
			catch (Exception)
			{
				// Any exception, such as a null format or too few powers, falls back to defStr.
				return defStr;
			}
		}

		/// <summary>
		/// Combines explicit option choices with this model's Name, Description and Series. powers
		/// must be non-null and is copied into a new array. AxisGroup and CommonAxis take the first
		/// option of their arrays, or null when the array is null or empty. Resistance is left
		/// unset.
		/// </summary>
		public DriveConfigItem NewDriverModelConfigItem(AxisConfigItem servoAxis, IEnumerable<PowerConfigItem> powers, VoltageConfigItem voltage, CommConfigItem comm, BaseConfigItem encoder, BaseConfigItem motor, BaseConfigItem specification)
		{
			return new DriveConfigItem()
			{
				OriginalModel = this.ConvertModelString(this.OriginalFormat, servoAxis, powers, voltage, comm, specification, string.Empty),
				DisplayedModel = this.ConvertModelString(this.DisplayFormat, servoAxis, powers, voltage, comm, specification, string.Empty),
				Model = this,
				AxisGroup = this.AxisGroupOptions?.FirstOrDefault(),
				Name = this.Name,
				Description = this.Description,
				Series = this.Series,
				ServoAxis = servoAxis,
				CommonAxis = this.CommonAxisConfigs?.FirstOrDefault(),
				Comm = comm,
				Encoder = encoder,
				Motor = motor,
				Powers = powers.ToArray(),
				Voltage = voltage,
				Specification = specification
			};
		}
		/// <summary>
		/// 是否是父
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool IsFather(ModelConfigItem other)
		{
			// Walks from other up its Father chain, comparing references, so the result is true
			// when this model is other itself or any ancestor of it. With A as father of B and B
			// as father of C, A.IsFather(C) and A.IsFather(A) are true, while C.IsFather(A) is
			// false.
			var item = other;
			while (item != null && this != item)
			{
				item = item.Father;
			}
			return this == item;
		}
		/// <summary>
		/// 是否是父
		/// </summary>
		public static bool IsFather(ModelConfigItem item1, ModelConfigItem item2)
		{
			// A null on either side gives false instead of throwing.
			return item1 != null && item2 != null && item1.IsFather(item2);
		}
	}
}
