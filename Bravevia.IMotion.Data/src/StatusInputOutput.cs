using System.Linq;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 输入输出状态及警告
    /// </summary>
    public class StatusInputOutput
    {
        public int[] Warnings { get; set; }


        /// <summary>
        /// Non-zero warning codes; none gives an empty array.
        /// </summary>
        public int[] GetWarnings() => (Warnings ?? new int[0]).Where(p => p != 0).ToArray();
    }
}
