using System;
using System.Collections.Generic;
using System.Linq;
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 电机轴节点
    /// </summary>
    public class AxisNode : SoemNode
    {
        /// <summary>
        /// 获取从站实例
        /// </summary>
        public EC_Slave Slave { get; }
        /// <summary>
        /// 轴号
        /// </summary>
        public byte Axis { get; }

        /// <summary>
        /// 初始化电机轴实例
        /// </summary>
        /// <param name="slave">从站实例</param>
        /// <param name="axis">轴号</param>
        /// <param name="categories">分类集合</param>
        /// <param name="sdoInfos">参数集合</param>
        public AxisNode(EC_Slave slave, byte axis, IEnumerable<Category> categories, IEnumerable<SdoInfo> sdoInfos)
        {
            Slave = slave;
            Axis = axis;
            // Parameters are looked up by both the Pr index and the EC index, so one config entry
            // can be found by either number.
            var prDic = sdoInfos.GroupBy(p => p.PrIndex).ToDictionary(p => p.Key, p => p.ToArray());
            var ecDic = sdoInfos.GroupBy(p => p.ECIndex).ToDictionary(p => p.Key, p => p.ToArray());
            foreach (var category in categories)
            {
                var list = new List<SdoInfo>();
                foreach (int prIndex in category.PrIndexes)
                {
                    if (prDic.ContainsKey(prIndex))
                    {
                        list.AddRange(prDic[prIndex]);
                    }
                    // Maps a Pr index to its object index per axis, e.g. axis 1, Pr 5 gives 0x3000
                    // + 0x800 + 5 = 0x3805.
                    ushort ecIndex = (ushort)(0x3000 + category.Axis * 0x800 + prIndex);
                    if (ecDic.ContainsKey(ecIndex))
                    {
                        list.AddRange(ecDic[ecIndex]);
                    }
                }
                // Categories that match no parameter get no group node.
                if (list.Count != 0)
                {
                    Nodes.Add(new GroupNode(category.Name, list));
                }
            }
        }

        /// <summary>
        /// 参数写入驱动器
        /// </summary>
        public override bool Push()
        {
            if (Simu) { return true; }
            // Returns false when no parameter reports a successful write, so the save is only
            // requested after at least one write; a partial write is saved but reported as failed.
            var written = SdoInfos.Count(p => p.WriteValue());
            if (written == 0) { return false; }
            byte[] bytes = { 0x73, 0x61, 0x76, 0x65 };//save
            // Writes the bytes of "save" to object 0x1010 with sub-index axis + 1, so axis 0 uses
            // sub-index 1.
            if (!SOEMHelper.SDOwrite(Slave, 0x1010, (byte)(Axis + 1), false, bytes.Length, bytes)) { return false; }
            DateTime end = DateTime.Now.AddSeconds(3);
            // Polls for up to 3 seconds, every 50 ms, until the drive reads back 1, 0, 0, 0; if
            // that never comes, the result is false.
            while (DateTime.Now < end)
            {
                if (SOEMHelper.SDOread(Slave, 0x1010, (byte)(Axis + 1), false, bytes.Length, bytes)
                    && bytes[0] == 1 && bytes[1] == 0 && bytes[2] == 0 && bytes[3] == 0)
                {
                    return written == SdoInfos.Length;
                }
                System.Threading.Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// 以字符串形式返回轴序
        /// </summary>
        public override string ToString() { return Axis.GetAxisName(); }
    }
}
