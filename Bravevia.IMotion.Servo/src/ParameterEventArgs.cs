/*
 * Carries a ParameterType together with a payload of any type T to event handlers; both are set
 * once in the constructor and stay read-only.
 */
using System;
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    /// <summary>参数事件参数</summary>
    public class ParameterEventArgs<T> : EventArgs
    {
        public ParameterType Type { get; }
        public T Data { get; }

        #region 构造函数
        public ParameterEventArgs(ParameterType parameterType, T data)
        {
            Type = parameterType;
            Data = data;
        }
        #endregion 构造函数
    }
}
