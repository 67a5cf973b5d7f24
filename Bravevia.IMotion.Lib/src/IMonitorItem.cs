using System.ComponentModel;

namespace Bravevia.IMotion.Lib
{
    /// <summary>
    /// Changes to these items are raised through PropertyChanged.
    /// </summary>
    public interface IMonitorItem:INotifyPropertyChanged
    {
        /// <summary>
        /// 监控项名称
        /// 不要单用这个配置属性作为名称来判断,可使用
        /// SimpleName (编辑名,唯一)或 CompleteName (完整名,唯一)
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 完整名称
        /// </summary>
        string CompleteName { get; }

        /// <summary>
        /// 编辑名称
        /// </summary>
        string SimpleName { get; }

        /// <summary>
        /// Groups monitor items.
        /// </summary>
        string Classification { get; }
        /// <summary>
        /// 采样速率/频率
        /// </summary>
        decimal PickRate { get; }

        /// <summary>
        /// 采样因子
        /// </summary>
        decimal PickFactor { get; }

        /// <summary>
        /// 偏移
        /// </summary>
        double Offset { get; }

        /// <summary>
        /// 水平偏移
        /// </summary>
        double OffsetX { get; }

        /// <summary>
        /// 水平轴的数据是否指示在上面
        /// </summary>
        bool IsHorizontalAxisTop { get; }
        /// <summary>
        /// Disabled items are not sampled.
        /// </summary>
        bool Enabled { get; }
    }
}
