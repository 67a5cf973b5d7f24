/*
 * Byte-sized states for one run of a motor function; values count up from 0 in declaration order,
 * so ParamDirty is 5.
 */
namespace Bravevia.IMotion.Data
{
    public enum MotorFuncExecuteStatus : byte
    {
        Unexecuted,
        Executing,
        Success,
        Failed,
        /// <summary>
        /// 状态未能读取，待检测
        /// </summary>
        Detected,
        /// <summary>
        /// 相关参数值不符合预期
        /// </summary>
        ParamDirty
    }
}
