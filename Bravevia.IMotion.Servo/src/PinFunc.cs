using System;
using System.Collections.Generic;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 引脚寄存器
    /// </summary>
    public class PinFunc
    {
        /// <summary>
        /// 寄存器地址
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 翻译后的代码缩写 Token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 配置后的代码常量名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 输入输出类型
        /// </summary>
        public Direction Direction { get; set; }

        /// <summary>
        /// 协议代码
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 获取包含触发逻辑的代码
        /// </summary>
        public int GetLogicalCode(ConnectLogic logicCode) => (byte)logicCode << 6 | Code;

        /// <summary>
        /// 支持的控制模式 Flag
        /// </summary>
        public Dictionary<ControlMode, bool> SupportedControlModes { get; set; }

        /// <summary>
        /// 支持的触发逻辑 Flag
        /// </summary>
        public Dictionary<ConnectLogic, bool> SupportedConnectLogics { get; set; }

        /// <summary>
        /// 克隆对象
        /// </summary>
        public PinFunc Clone() => MemberwiseClone() as PinFunc;
    }
}
