namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 下 驱动器 视角
    /// </summary>
    public interface ISituation
    {
        /// <summary>
        /// 提供一个轴编号, 获取关于该轴的环境物
        /// </summary>
        /// <param name="axis">轴编号</param>
        void GetSituation(byte axis);
    }
}
