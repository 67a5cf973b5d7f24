/*
 * Holds plain property containers for the friction compensation calculation: integer step and
 * sample counters for data handling, and friction detection values.
 */
namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// These are eight integer counters with no logic; every one starts at zero.
    /// </summary>
    public class Fric_stDataHandleNu
    {
        public int MaxStep { get; set; }
        public int MaxSamp { get; set; }
        public int AveDate { get; set; }
        public int SumCal { get; set; }
        public int StratCal { get; set; }
        public int EndCal { get; set; }
        public int StepIndex { get; set; }
        public int SpdRefSwTimer { get; set; }
    }

    public class Fric_stInfo /*关于摩擦检测的数据*/
    {
        public double VisFricGain { get; set; }/*12.20  粘性摩擦增益                         -- 摩擦补偿的输出*/
        public double TorqAddPer { get; set; }
        public double CoulFricPer { get; set; }/*12.20  库伦摩擦比例                         -- 摩擦补偿的输出*/
        public double InertiaRatio { get; set; }/*12.20  惯量比反馈值                        -- 摩擦补偿的输出*/
        /// <summary>
        /// SpdDly is the only integer among the detection values; all the others are doubles.
        /// </summary>
        public int SpdDly { get; set; }/*速度响应延时                                        -- 这项不进入写公式闭环*/
        public double AveAccFdb { get; set; }/*速度响应的平均加速度                          -- 这项不进入写公式闭环*/
    }
}
