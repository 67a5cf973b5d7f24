namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// IO管脚的设置
    /// </summary>
    public class PinSetting
    {
        /// <summary>
        /// IO方向
        /// </summary>
        public Direction Dir { get; set; }

        /// <summary>
        /// IO管脚索引
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// IO管脚名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Read from the SIGN column of the "PinSign" table.
        /// </summary>
        public string Sign { get; set; }

        /// <summary>
        /// 对应参数索引
        /// </summary>
        public int Assortment { get; set; }

        /// <summary>
        /// 对应参数子索引
        /// </summary>
        public int No { get; set; }
    }
}
