/*
 * Models one I/O pin of an axis whose whole configuration lives in one associated parameter. Each
 * of the low three bytes holds one control mode's setting: byte 0 for position, byte 1 for speed,
 * byte 2 for torque. Within a byte, the function code sits in bits 0-5 and the connect logic in
 * bits 6-7. FuncCodes and ConnectLogics decode that value on first access and cache it, and
 * FuncCode and CurrentLogic pick the entry for the axis's current control mode. SetFuncCodes packs
 * new settings back into the parameter and drops both caches, and ClearCache does the same when
 * the parameter value changes elsewhere.
 */
using System.Collections.Generic;
using Bravevia.IMotion.Lib;
namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 引脚
    /// </summary>
    public class Pin
    {
        Dictionary<ControlMode, PinFunc> innerFuncCodes;//内部存储的功能集合
        Dictionary<ControlMode, ConnectLogic> connectLogics;//内部存储的逻辑集合

        /// <summary>
        /// 轴号
        /// </summary>
        public byte Axis { get; internal set; }
        /// <summary>
        /// 引脚名
        /// </summary>
        public string Name { get; internal set; }
        /// <summary>
        /// 输入引脚还是输出引脚
        /// </summary>
        public Direction Direction { get; internal set; }
        /// <summary>
        /// 正负逻辑
        /// </summary>
        public string Sign { get; internal set; }
        /// <summary>
        /// 测试用
        /// </summary>
        public bool Value { get; set; }//测试端口值
        /// <summary>
        /// 关联参数
        /// </summary>
        public Parameter AssociatedParameter { get; internal set; }//关联参数
        /// <summary>
        /// 当前模式下的功能码
        /// </summary>
        public PinFunc FuncCode
        {
            // Only Position, Speed and Torque are keys, so any other control mode of the axis
            // fails this lookup.
            get { return FuncCodes[Driver.ControlModes[Axis]]; }
        }
        readonly int funcCodeMask = 0b111111;//功能码：6bit
        readonly int logicMask = 0b11000000;//逻辑：2bit
        /// <summary>
        /// 所有模式下的功能码（缓存）
        /// </summary>
        public Dictionary<ControlMode, PinFunc> FuncCodes
        {
            get
            {
                // Built only on first access: the three codes are decoded from the parameter value
                // at that moment and matched through PinTarget.GetFuncCode. They are kept until
                // ClearCache or SetFuncCodes resets the field.
                return innerFuncCodes = innerFuncCodes ?? new Dictionary<ControlMode, PinFunc>
                {
                    [ControlMode.Position] = AppService.PinTarget.GetFuncCode(Direction, codePos),
                    [ControlMode.Speed] = AppService.PinTarget.GetFuncCode(Direction, codeSpd),
                    [ControlMode.Torque] = AppService.PinTarget.GetFuncCode(Direction, codeTrq)
                };
            }
        }
        int codePos => (int)AssociatedParameter.GetLongValue() & funcCodeMask;//位置模式的功能码
        /// <summary>
        /// Shift binds tighter than &amp;, so this is (value &gt;&gt; 8) &amp; 0x3F; for 0x0243 it
        /// gives 2.
        /// </summary>
        int codeSpd => (int)AssociatedParameter.GetLongValue() >> 8 & funcCodeMask;//速度模式的功能码
        int codeTrq => (int)AssociatedParameter.GetLongValue() >> 16 & funcCodeMask;//转矩模式的功能码

        /// <summary>
        /// 当前模式下的连接逻辑
        /// </summary>
        public Dictionary<ControlMode, ConnectLogic> ConnectLogics
        {
            get
            {
                return connectLogics = connectLogics ?? new Dictionary<ControlMode, ConnectLogic>
                {
                    [ControlMode.Position] = logicPos,
                    [ControlMode.Speed] = logicSpd,
                    [ControlMode.Torque] = logicTrq
                };
            }
        }
        ConnectLogic logicPos => _ConnectLogic((int)AssociatedParameter.GetLongValue());//位置模式的逻辑
        ConnectLogic logicSpd => _ConnectLogic((int)AssociatedParameter.GetLongValue() >> 8);//速度模式的逻辑
        ConnectLogic logicTrq => _ConnectLogic((int)AssociatedParameter.GetLongValue() >> 16);//转矩模式的逻辑
        /// <summary>
        /// Keeps bits 6-7 of the given byte: for 0x43 (67), that is 0x40 &gt;&gt; 6 = 1.
        /// </summary>
        ConnectLogic _ConnectLogic(int value) => (ConnectLogic)((value & logicMask) >> 6);
        /// <summary>
        /// 当前逻辑
        /// </summary>
        public ConnectLogic CurrentLogic
        {
            get { return ConnectLogics[Driver.ControlModes[Axis]]; }
        }

        /// <summary>
        /// 配置
        /// </summary>
        public void SetFuncCodes(Dictionary<ControlMode, PinFunc> funCodes, Dictionary<ControlMode, ConnectLogic> logics)
        {
            // Caches are dropped first so the next read decodes the value just written.
            connectLogics = null;
            innerFuncCodes = null;

            int modePosition = Encode(funCodes, logics, ControlMode.Position);
            int modeSpeed = Encode(funCodes, logics, ControlMode.Speed);
            int modeTorque = Encode(funCodes, logics, ControlMode.Torque);
            AssociatedParameter.Write(Combine(modePosition, modeSpeed, modeTorque), false);
        }
        int Encode(Dictionary<ControlMode, PinFunc> funCodes, Dictionary<ControlMode, ConnectLogic> logics, ControlMode mode)
        {
            if (funCodes.TryGetValue(mode, out PinFunc pin))
            {
                if (logics.TryGetValue(mode, out ConnectLogic logic))
                {
                    // Logic goes to bits 6-7 and the code to the low bits, so logic 1 with code 3
                    // gives 64 | 3 = 67 (0x43).
                    return ((byte)logic << 6) | pin.Code;
                }
            }
            // A mode missing from either dictionary is encoded as 0 for its byte.
            return 0;
        }
        int Combine(int Position, int Speed, int Torque)
        {
            // Position fills byte 0, speed byte 1 and torque byte 2, so Combine(0x43, 0x02, 0) =
            // 0x0243.
            return Position | (Speed << 8) | (Torque << 16);
        }

        /// <summary>
        /// 清空缓存，重置状态
        /// </summary>
        public void ClearCache()
        {
            innerFuncCodes = null;
            connectLogics = null;
        }


        /// <summary>
        /// 驱动器
        /// </summary>
        public Driver Driver { get; internal set; }
        /// <summary>
        /// 单参数索引（可选）
        /// </summary>
        public int Index { get; set; } = -1;
    }

    /// <summary>
    /// Monitoring entry for one pin function of an axis, built per direction by
    /// PinTarget.PrimaryInit.
    /// </summary>
    public class Function
    {
        public byte Axis { get; set; }//轴号

        public Direction Dir { get; set; }

        public PinFunc FuncCode { get; set; }//功能码

        public bool Enable { get; set; }//使能与否

        public int Index { get; set; }//引脚索引
    }
}
