namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 试运行功能
    /// </summary>
    public enum TrialRunUse:int
    {
        /// <summary>
        /// Values start at 100 to stand apart from the smaller trial codes.
        /// </summary>
        SetZone=100,//开启归零位置区域设定功能
        Motion =101,//开启运动功能
    }
}
