/*
 * Keeps a drive's descriptive metadata together with an axis list and a sorted parameter array.
 * Reads return only the parameters whose axis is in that list. The generic subclass gives the same
 * storage typed to one parameter kind. The multi-set subclass adds condition expressions: when a
 * parameter's EEPValue changes, these may switch every parameter to another set index. SetAxes and
 * SetParameters store sorted copies, and the getters filter and copy again, so callers do not hold
 * the stored arrays. Cloning builds an instance of the runtime type through its public
 * parameterless constructor, then applies the axes and parameters again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravevia.IMotion.Lib;
using System.ComponentModel;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 参数管理类基类。
    /// </summary>
    public class BaseParameterManagement
    {
        /// <summary>
        /// 驱动器型号信息，建议设计为枚举类型
        /// </summary>
        public virtual String DriveModel { get; set; } = "BRAVEVIATRIAL";

        /// <summary>
        /// DSP固件版本 ，建议设计为类似“1.0.1”的格式 
        /// </summary>
        public virtual String DSPVersion { get; set; } = "0.0.0";

        /// <summary>
        /// FPGA固件版本  ，建议设计为类似“1.0.1”的格式 
        /// </summary>
        public virtual String FPGAVersion { get; set; } = "0.0.0";

        /// <summary>
        /// 文件创建时间
        /// </summary>
        public virtual DateTime DateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 描述文字
        /// </summary>
        public virtual String Description { get; set; }

        /// <summary>
        /// 设置当前管理类中所具有的驱动器轴个数
        /// </summary>
        /// <param name="axes">轴号集合，可选的，按电路板上PIN信号定义，A轴为0，B/C/D轴依此类推</param>
        public virtual void SetAxes(IEnumerable<Byte> axes)
        {
            // Stored in ascending order, so axes given as {2, 0} come back from GetAxes as {0, 2}.
            // Duplicates are kept.
            Axes = axes.OrderBy(p => p).ToArray();
        }

        /// <summary>
        /// 返回当前管理类中所具有的驱动器轴个数
        /// </summary>
        public virtual Byte[] GetAxes()
        {
            // ToArray hands out a new array, so changing the result does not change the stored
            // axes.
            return Axes.ToArray();
        }

        /// <summary>
        /// 设置当前管理类中所具有的参数集合
        /// </summary>
        /// <param name="parameters">参数集合</param>
        public virtual void SetParameters(IEnumerable<IParameter> parameters)
        {
            // Sorted by axis, then index, then sub-index. The array keeps every parameter given,
            // including ones on axes not listed in Axes.
            Parameters = parameters.OrderBy(p => p.Axis).ThenBy(p => p.Index).ThenBy(p => p.SubIndex).ToArray();
        }

        /// <summary>
        /// 返回当前管理类中所具有的参数集合
        /// </summary>
        public virtual IParameter[] GetParameters()
        {
            // Axis filtering happens on read. A parameter on axis 3 stays stored, but it is not
            // returned while Axes lacks 3.
            return Parameters.Where(p => Axes.Contains(p.Axis)).ToArray();
        }

        /// <summary>
        /// 申明轴内数组
        /// </summary>
        protected virtual Byte[] Axes { get; set; } = new Byte[] { };

        /// <summary>
        /// 申明参数集合
        /// </summary>
        protected virtual IParameter[] Parameters { get; set; } = new IParameter[] { };

        /// <summary>
        /// 克隆一个新对象
        /// </summary>
        /// <param name="axes">指定克隆的轴号集合</param>
        /// <param name="predicate">指定克隆的参数别名集合</param>
        public virtual BaseParameterManagement Clone(IEnumerable<Byte> axes, Func<IParameter, Boolean> predicate = null)
        {
            // CreateInstance needs a public parameterless constructor on the runtime type.
            // DateTime is not copied, so the clone keeps the time of its own construction.
            var clone = (BaseParameterManagement)Activator.CreateInstance(GetType());
            clone.DriveModel = DriveModel;
            clone.DSPVersion = DSPVersion;
            clone.FPGAVersion = FPGAVersion;
            clone.Description = Description;
            // A null axes argument keeps all current axes. Otherwise only requested axes that this
            // instance already has survive: {1, 5} against {0, 1} gives {1}.
            clone.SetAxes(axes?.Intersect(GetAxes()) ?? GetAxes());
            // The source is this instance's visible parameters, filtered by predicate; the same
            // parameter objects are passed on. Because clone is typed as the base class, this
            // calls the IParameter overload of SetParameters.
            clone.SetParameters(GetParameters().Where(p => predicate == null || predicate(p)));
            return clone;
        }

        /// <summary>
        /// 克隆一个新对象，并将所有初值赋进现在值和缺省值里
        /// </summary>
        public virtual BaseParameterManagement Clone()
        {
            var clone = (BaseParameterManagement)Activator.CreateInstance(GetType());
            clone.DriveModel = DriveModel;
            clone.DSPVersion = DSPVersion;
            clone.FPGAVersion = FPGAVersion;
            clone.Description = Description;
            clone.SetAxes(GetAxes());
            // Each parameter is cloned, and the clone's InitialValue and EEPValue are both set to
            // its DEFValue, so the new manager starts from default values.
            clone.SetParameters(GetParameters().Select(p => { var q = p.Clone(); q.InitialValue = q.EEPValue = q.DEFValue; return q; }));
            return clone;
        }
    }

    /// <summary>
    /// 参数管理基类的子类
    /// </summary>
    /// <typeparam name="T">该子类所管理的参数类型</typeparam>
    public class BaseParameterManagement<T> : BaseParameterManagement where T : IParameter
    {
        /// <summary>
        /// 申明参数集合
        /// </summary>
        protected new virtual T[] Parameters
        {
            // Reads and writes go to the base class storage. Elements that are not of type T are
            // dropped on read, so mixed content is hidden rather than rejected.
            get => base.Parameters.OfType<T>().ToArray();
            set => base.Parameters = value.OfType<IParameter>().ToArray();
        }

        /// <summary>
        /// 设置当前管理类中所具有的参数集合
        /// </summary>
        /// <param name="parameters">参数集合</param>
        public virtual void SetParameters(IEnumerable<T> parameters)
        {
            Parameters = parameters.OrderBy(p => p.Axis).ThenBy(p => p.Index).ThenBy(p => p.SubIndex).ToArray();
        }

        /// <summary>
        /// 返回当前管理类中所具有的参数集合
        /// </summary>
        public new virtual T[] GetParameters()
        {
            return Parameters.Where(p => Axes.Contains(p.Axis)).ToArray();
        }
    }

    /// <summary>
    /// 多组参数管理类
    /// </summary>
    public class MultipleSetsParameterManagement<T> : BaseParameterManagement<T> where T : IMultipleSetsParameter, INotifyPropertyChanged
    {
        /// <summary>
        /// 记录参数管理当前正在使用的参数集索引
        /// </summary>
        protected virtual Int32 SetIndex { get; set; }

        /// <summary>
        /// 多组条件表达式
        /// </summary>
        protected virtual Dictionary<Int32, String> Expressions { get; private set; } = new Dictionary<Int32, String>();

        /// <summary>
        /// 多组条件断言集合
        /// </summary>
        protected virtual Dictionary<Int32, IAssertion[]> Assertions { get; private set; } = new Dictionary<Int32, IAssertion[]>();

        #region 构造函数
        /// <summary>
        /// 多组参数管理类的构造函数
        /// </summary>
        public MultipleSetsParameterManagement()
        { }
        #endregion

        /// <summary>
        /// 统一设置所有的条件表达式
        /// </summary>
        /// <param name="expressions">条件表达式集合，以索状态做为键，条件表达式做为值</param>
        public virtual void SetExpressions(IDictionary<Int32, String> expressions)
        {
            Expressions = expressions.ToDictionary(p => p.Key, p => p.Value);
            // Looks parameters up by index and sub-index only, ignoring axis. It searches
            // Parameters as they are when the lookup runs, not as they were when this lambda was
            // made.
            Func<Int32, Int32, T> parameter = (index, subIndex) => Parameters.FirstOrDefault(q => q.Index == index && q.SubIndex == subIndex);
            // Expressions and Assertions are both keyed by set index and replaced together, so the
            // two dictionaries stay in step.
            Assertions = expressions.ToDictionary(p => p.Key, p => AssertionHelper.Parse(p.Value, parameter));
        }

        /// <summary>
        /// 获取所有的条件表达式
        /// </summary>
        public virtual Dictionary<Int32, String> GetExpressions()
        {
            return Expressions;
        }

        /// <summary>
        /// 设置当前管理类中所具有的参数集合
        /// </summary>
        /// <param name="parameters">参数集合</param>
        public override void SetParameters(IEnumerable<T> parameters)
        {
            // Handlers come off the old parameters before the new ones are stored, so a parameter
            // that leaves this manager no longer switches its set index.
            Array.ForEach(Parameters, p => p.PropertyChanged -= Parameter_PropertyChanged);
            base.SetParameters(parameters);
            Array.ForEach(Parameters, p => p.PropertyChanged += Parameter_PropertyChanged);
        }

        /// <summary>
        /// 改写值改变事件
        /// </summary>
        private void Parameter_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only an EEPValue change can switch the set. Other property changes are ignored,
            // including the SetIndex writes made below.
            if (e.PropertyName == nameof(IParameter.EEPValue))
            {
                var parameter = (T)sender;
                // The current set is skipped. The first other set, in dictionary enumeration
                // order, wins if its assertions reference a parameter with the sender's index and
                // sub-index and AssertionHelper.Validate accepts them. Its key is then pushed to
                // every parameter, which changes which Name, Description and Unit they report.
                foreach (var assertion in Assertions.Where(p => p.Key != SetIndex))
                {
                    var parameters = assertion.Value.OfType<Assertion<T>>().Select(p => p.Parameter()).Distinct().ToArray();
                    if (parameters.Any(p => p.Index == parameter.Index && p.SubIndex == parameter.SubIndex) && AssertionHelper.Validate(assertion.Value))
                    {
                        SetIndex = assertion.Key;
                        Array.ForEach(Parameters, p => p.SetIndex = SetIndex);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 克隆一个新对象
        /// </summary>
        /// <param name="axes">指定克隆的轴号集合</param>
        /// <param name="predicate">指定克隆的参数别名集合</param>
        public override BaseParameterManagement Clone(IEnumerable<Byte> axes, Func<IParameter, Boolean> predicate = null)
        {
            var clone = (MultipleSetsParameterManagement<T>)base.Clone(axes, predicate);
            // base.Clone stored the parameters through the IParameter overload, which attaches no
            // PropertyChanged handlers. Passing them through the typed override attaches the
            // handlers.
            clone.SetParameters(clone.Parameters);
            clone.SetIndex = SetIndex;
            // Parsing again binds the lookup lambdas to the clone's Parameters rather than to this
            // instance's.
            clone.SetExpressions(Expressions);
            return clone;
        }
    }
}
