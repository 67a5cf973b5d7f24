namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 适用的设备
    /// </summary>
    public enum SuitFor:int
    {
        /// <summary>
        /// Tells whether an item applies to a single axis or to all axes.
        /// </summary>
        SingleAxis=0,
        CommonAxis = 1,
    }
}
