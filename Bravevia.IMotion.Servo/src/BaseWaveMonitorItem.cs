/*
 * Base class for one waveform monitoring item: a display name, a category path, display settings
 * and a sample buffer. Each notifying setter skips the assignment and the PropertyChanged event
 * when the new value equals the old one. ReceiveData appends each incoming batch to Buffer and
 * then raises DataReceived with an array copy of the batch. Derived classes can override the
 * virtual properties, and they raise change notifications through PopPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;
using System.Diagnostics;

namespace Bravevia.IMotion.Servo
{
    public abstract class BaseWaveMonitorItem : IMonitorItem
    {
        /// <summary>
        /// 监控项在界面展示时的名称
        /// </summary>
        string name;

        /// <summary>
        /// Raised by the setters of Name, Classification, PickRate, PickFactor, Offset,
        /// IsHorizontalAxisTop and Enabled, and by PopPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Carries an array copy of each batch, not the caller's sequence.
        /// </summary>
        public event EventHandler<EventArgs<IEnumerable<double>>> DataReceived;

        /// <summary>
        /// 监控项在界面上显示的名字
        /// 派生类可覆盖
        /// </summary>
        public virtual string Name
        {
            get => name;
            set
            {
                // The comparison is ordinal and case-sensitive, so "Speed" to "speed" raises the
                // event. Setting null over null raises nothing.
                if (string.Equals(name, value, StringComparison.Ordinal))
                    return;
                name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        /// <summary>
        /// Returns Name by default, so it changes whenever Name does, but no event is raised under
        /// this property's own name.
        /// </summary>
        public virtual string CompleteName
        {
            get => Name;
        }

        /// <summary>
        /// 相比带身名称（CompleteName）属性是由分类+名称组成的，Name属性应该表达的是一个不带分类，纯粹的名称
        /// SimpleName属性可以理解为删除了任何前缀（由后加工附加的CYCLE_、前缀）的“真正的”名字
        /// 派生类可覆盖
        /// </summary>
        public virtual string SimpleName
        {
            get => Name;
        }

        /// <summary>
        /// 监控项的分类，客户端按分类组织监控项序，客户端自定义序列可为一个或多个层级
        /// 派生类可覆盖
        /// 客户端按分类组织监控项显示，并支持任意多个层级
        /// 示例： “电流,硬件加工,西门子,0”  或 “系统,编绳机构,相位,4”
        /// </summary>
        string classification;
        public virtual string Classification
        {
            get => classification;
            set
            {
                if (string.Equals(classification, value, StringComparison.Ordinal))
                    return;
                classification = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Classification)));
            }
        }

        /// <summary>
        /// 采样比率
        /// 表示等比例采样：没3个取1个
        /// 派生类可覆盖
        /// </summary>
        /// <value>The pick rate.</value>
        decimal pickRate = decimal.One;
        /// <summary>
        /// 采样比率
        /// 表示等比例采样：没3个取1个
        /// 派生类可覆盖
        /// </summary>
        /// <value>The pick rate.</value>
        public virtual decimal PickRate
        {
            get => pickRate;
            set
            {
                // decimal.Equals compares values, so setting 1.0m over the default 1m changes
                // nothing and raises no event.
                if (decimal.Equals(pickRate, value))
                    return;
                // The rate is only stored and announced here; nothing in this class applies it to
                // Buffer.
                pickRate = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PickRate)));
            }
        }

        /// <summary>
        /// 与采样比率相似，进增幅的比率
        /// 采样后，在放大或缩小（整体上下）
        /// </summary>
        /// <value>The pick factor.</value>
        decimal pickFactor = decimal.One;
        /// <summary>
        /// 与采样比率相似，进增幅的比率
        /// 采样后，在放大或缩小（整体上下）
        /// </summary>
        /// <value>The pick factor.</value>
        public virtual decimal PickFactor
        {
            get => pickFactor;
            set
            {
                if (decimal.Equals(pickFactor, value))
                    return;
                // Stored and announced only; the received samples in Buffer are not scaled by this
                // class.
                pickFactor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PickFactor)));
            }
        }

        /// <summary>
        /// 上下偏移
        /// 采样后将整个值*累加（偏移量）
        /// </summary>
        /// <value>The offset.</value>
        double offset = 0;
        /// <summary>
        /// 上下偏移
        /// 采样后将整个值*累加（偏移量）
        /// </summary>
        /// <value>The offset.</value>
        public virtual double Offset
        {
            get => offset;
            set
            {
                // Plain double equality: NaN never equals itself, so assigning NaN raises the
                // event every time.
                if (offset == value)
                    return;
                offset = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Offset)));
            }
        }

        double offsetX = 0;
        /// <summary>
        /// 水平偏移
        /// </summary>
        public virtual double OffsetX
        {
            get => offsetX;
            set
            {
                if (offsetX == value)
                    return;
                offsetX = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OffsetX)));
            }
        }

        bool isHorizontalAxisTop;
        public virtual bool IsHorizontalAxisTop
        {
            get => isHorizontalAxisTop;
            set
            {
                if (isHorizontalAxisTop == value)
                    return;
                isHorizontalAxisTop = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsHorizontalAxisTop)));
            }
        }

        bool enabled;
        public virtual bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled == value)
                    return;
                enabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Enabled)));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        WaveItem pickWaveItem = null;
        public virtual WaveItem PickWaveItem
        {
            get => pickWaveItem;
            set
            {
                // Checked by reference, because == on these class types compares references unless
                // an operator is defined for them.
                if (pickWaveItem == value)
                    return;
                // Unlike the notifying setters above, this setter raises no PropertyChanged event,
                // so bound views are not told of the change.
                pickWaveItem = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        WaveAddress triggerAddress = null;
        public virtual WaveAddress TriggerAddress
        {
            get => triggerAddress;
            set
            {
                if (triggerAddress == value)
                    return;
                // Also raises no change notification.
                triggerAddress = value;
            }
        }

        /// <summary>
        /// Gets every received sample appended, in arrival order, across all ReceiveData calls. The
        /// list itself is public, so outside code may change it directly.
        /// </summary>
        public List<double> Buffer { get; } = new List<double>();

        /// <summary>
        /// 接收由服务端传来的数据
        /// </summary>
        public virtual void ReceiveData(IEnumerable<double> data)
        {
            // The data sequence is enumerated twice, once here and once by ToArray, so it must
            // yield the same values both times. For example, a batch of 4 samples adds 4 entries,
            // and handlers then receive those same 4 values.
            Buffer.AddRange(data);
            DataReceived?.Invoke(this, new EventArgs<IEnumerable<double>>(data.ToArray()));
        }

        protected void PopPropertyChanged(string propertyName)
        { 
            // C# lets only the declaring class invoke an event, so derived classes call this to
            // announce changes to their own properties.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
