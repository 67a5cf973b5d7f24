using System.Collections.Generic;
using System.Linq;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 参数子组节点
    /// </summary>
    public class GroupNode : SoemNode
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// 子组参数集合
        /// </summary>
        public override SdoInfo[] SdoInfos { get; }

        /// <summary>
        /// 初始化参数偏移量子组实例
        /// </summary>
        /// <param name="name">子组名称</param>
        /// <param name="sdoInfos">参数集合</param>
        public GroupNode(string name, IEnumerable<SdoInfo> sdoInfos)
        {
            Name = name;
            // Sorted by EC index then sub-index; Distinct drops an entry that appears twice, such
            // as one added by both its Pr and EC index.
            SdoInfos = sdoInfos.OrderBy(p => p.ECIndex).ThenBy(p => p.ECSubIndex).Distinct().ToArray();
        }

        /// <summary>
        /// 从驱动器读取参数（模拟的参数取默认值），遇到读取失败即停止
        /// </summary>
        public override bool Pull() { return SdoInfos.All(p => p.ReadValue()); }

        /// <summary>
        /// 参数写入驱动器
        /// </summary>
        public override bool Push() { return Simu || (SdoInfos.Length > 0 && SdoInfos.Count(p => p.WriteValue()) == SdoInfos.Length); }

        /// <summary>
        /// 以字符串形式返回名称
        /// </summary>
        public override string ToString() { return Name; }
    }
}
