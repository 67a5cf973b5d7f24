namespace Bravevia.IMotion.Lib
{
    /// <summary>
    ///     波形触发条件
    /// </summary>
    public class WaveTrigger
    {
        /// <summary>
        ///     触发位置
        /// </summary>
        public byte Position { get; set; }

        /// <summary>
        ///     单次触发
        /// </summary>
        public byte Single { get; set; }

        /// <summary>
        ///     条件：0无，1 A，2 B，3 A与B，4 A或B
        /// </summary>
        public byte Condition { get; set; }

        public WaveTriggerItem TriggerA { get; set; } = new WaveTriggerItem();

        public WaveTriggerItem TriggerB { get; set; } = new WaveTriggerItem();
    }

    /// <summary>
    ///     单个触发源
    /// </summary>
    public class WaveTriggerItem
    {
        public uint Address { get; set; }

        public byte DataBits { get; set; }

        public byte Filter { get; set; }

        public int Level { get; set; }

        public byte Slope { get; set; }
    }
}
