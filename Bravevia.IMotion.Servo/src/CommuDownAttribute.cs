using System;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 下行通讯指令属性
    /// </summary>
    public class CommuDownAttribute : Attribute
    {
        /// <summary>
        /// 通讯指令码
        /// </summary>
        public CmdCode CmdCode { get; }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="cmdCode"></param>
        public CommuDownAttribute(CmdCode cmdCode)
        {
            // The code is stored unchanged and only read back through the getter, so it is fixed
            // for the lifetime of the attribute.
            this.CmdCode = cmdCode;
        }
    }
}
