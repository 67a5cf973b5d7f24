using Bravevia.IMotion.Lib;
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 表示提供测试运转功能的运动方式的定义类
    /// </summary>
    public class MotionCfg
    {
        /// <summary>
        /// 获取运动轴轴号
        /// </summary>
        public byte Axis;

        /// <summary>
        /// 获取运动的方向
        /// </summary>
        public int Dir;
    }
}
