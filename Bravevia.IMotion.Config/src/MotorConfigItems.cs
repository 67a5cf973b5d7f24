/*
 * Declares motor-side option items: inertia and phase-sequence options tied to a supplier through
 * ISupplierConfigItem, and encoder options carrying an integer type value. MotorParameter is a
 * plain record of numeric motor values plus lists of related scheme ids. All types here hold
 * properties only, with no logic.
 */
namespace Bravevia.IMotion.Config
{
	/// <summary>
	/// 属于某个供应商的配置项
	/// </summary>
	public interface ISupplierConfigItem
	{
		/// <summary>
		/// Implemented by InertiaConfigItem and SequenceConfigItem, each of which exposes a
		/// settable Supplier reference.
		/// </summary>
		SupplierConfigItem Supplier { get; set; }
	}

	/// <summary>
	/// 惯量配置项
	/// </summary>
	public class InertiaConfigItem : BaseConfigItem, ISupplierConfigItem
	{
		public SupplierConfigItem Supplier { get; set; }
	}

	/// <summary>
	/// 相序配置项
	/// </summary>
	public class SequenceConfigItem : BaseConfigItem, ISupplierConfigItem
	{
		public SupplierConfigItem Supplier { get; set; }
	}

	/// <summary>
	/// 编码器配置项
	/// </summary>
	public class EncoderConfigItem : BaseConfigItem
	{
		/// <summary>
		/// 编码器类型值
		/// </summary>
		public int Encoder { get; set; }
	}

	/// <summary>
	/// 电机参数
	/// </summary>
	public class MotorParameter
	{
		/// <summary>
		/// Each numeric parameter is held as an unsigned 16-bit value, except PolsePairs, which is
		/// a byte; no units or scaling are applied here.
		/// </summary>
		public ushort MaxSpeedx1_2 { get; set; }
		public ushort Current { get; set; }
		public ushort Torque { get; set; }
		public ushort MaxTorque { get; set; }
		public ushort Inertia { get; set; }
		public ushort Bemf { get; set; }
		public ushort Resistance { get; set; }
		public ushort Inductance { get; set; }
		public byte PolsePairs { get; set; }
		public ushort Angle { get; set; }
		public ushort SetSpeed { get; set; }
		public ushort HotTimeConstant { get; set; }
		public string[] SpeedSchemeIds { get; set; }
		public string[] TorqueSchemeIds { get; set; }
		public string[] RigiditySchemeIds { get; set; }
		public string Remark { get; set; }
	}
}
