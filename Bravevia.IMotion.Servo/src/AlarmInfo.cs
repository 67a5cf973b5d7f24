namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 告警对应基础信息
    /// </summary>
    public class AlarmInfo
    {
        /// <summary>
        /// 告警类型
        /// </summary>
        public AlarmType Type { get; set; }

        /// <summary>
        /// 告警码
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 英文标识
        /// </summary>
        public string Mark { get; set; }

        /// <summary>
        /// 对应屏蔽码
        /// </summary>
        public int MaskCode { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 故障原因
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// 解决措施
        /// </summary>
        public string Solution { get; set; }
    }
}
