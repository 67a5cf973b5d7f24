using System;
using System.Collections.Generic;
using System.Linq;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 各轴监控量的当前值；值改变时发出 ValueChanged
    /// </summary>
    public class MonitorManagement
    {
        private readonly Dictionary<MonitorConfig.Type2, object>[] values;

        /// <summary>
        /// Raised with the axis, the item and the new value.
        /// </summary>
        public event Action<byte, MonitorConfig.Type2, object> ValueChanged;

        public MonitorManagement(int axisNum, IEnumerable<MonitorConfig.Type2> items)
        {
            values = Enumerable.Range(0, axisNum).Select(p => (items ?? new MonitorConfig.Type2[0]).Distinct().ToDictionary(q => q, q => (object)null)).ToArray();
        }

        /// <summary>
        /// Values for an axis out of range or an item not configured are ignored.
        /// </summary>
        public void SetValue(byte axis, MonitorConfig.Type2 type, object value)
        {
            if (axis >= values.Length || !values[axis].ContainsKey(type))
            {
                return;
            }
            values[axis][type] = value;
            ValueChanged?.Invoke(axis, type, value);
        }
    }
}
