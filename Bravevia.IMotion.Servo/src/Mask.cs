/*
 * Describes one masked alarm or warning on a given axis and lets collections of masks be compared
 * by what they mask. CreateInstance copies the type, mask code and descriptive text of an
 * AlarmInfo and adds the axis. MaskComparer treats two masks as equal when their type and mask
 * code match, whatever their axis or text.
 */
using System.Collections.Generic;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 屏蔽码对应信息
    /// </summary>
    public class Mask
    {
        /// <summary>
        /// 对应轴
        /// </summary>
        public byte Axis { get; set; }

        /// <summary>
        /// 屏蔽码类型
        /// </summary>
        public AlarmType Type { get; set; }

        /// <summary>
        /// 屏蔽码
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

        /// <summary>
        /// ctor
        /// </summary>
        public Mask()
        {

        }

        /// <summary>
        /// Every parameter is optional, but a call with no arguments binds to the parameterless
        /// constructor, which overload resolution prefers.
        /// </summary>
        public Mask(byte axis = 0, AlarmType type = AlarmType.Alarm, int maskCode = 0, string name = null, string reason = null, string solution = null)
        {
            this.Axis = axis;
            this.Type = type;
            this.MaskCode = maskCode;
            this.Name = name;
            this.Reason = reason;
            this.Solution = solution;
        }

        /// <summary>
        /// 新建屏蔽码信息实例
        /// </summary>
        /// <param name="axis">轴号</param>
        /// <param name="config">告警信息</param>
        /// <returns></returns>
        public static Mask CreateInstance(byte axis, AlarmInfo config)
        {
            // A null AlarmInfo, such as the result of GetAlarmInfo for an unknown code, gives null
            // instead of a mask.
            if (config != null)
            {
                return new Mask
                {
                    Axis = axis,
                    Type = config.Type,
                    MaskCode = config.MaskCode,
                    Name = config.Name,
                    Reason = config.Reason,
                    Solution = config.Solution,
                };
            }
            return null;
        }
    }

    /// <summary>
    /// 屏蔽码对应信息的比较器
    /// </summary>
    public class MaskComparer : IEqualityComparer<Mask>
    {
        public bool Equals(Mask x, Mask y)
        {
            // Covers the case where both arguments are the same reference and the case where both
            // are null.
            if (object.Equals(x, y))
                return true;
            if ((x == null) ^ (y == null))
                return false;

            // Axis and the text fields are ignored, so masks for axis 1 and axis 2 that both have
            // type Alarm and code 5 count as equal.
            return object.Equals(x.Type, y.Type) && object.Equals(x.MaskCode, y.MaskCode);
        }

        public int GetHashCode(Mask obj)
        {
            if (obj == null)
                return 0;

            // Hashes the same two fields that Equals compares, so masks that compare equal always
            // produce the same hash.
            return (obj.Type, obj.MaskCode).GetHashCode();
        }
    }
}
