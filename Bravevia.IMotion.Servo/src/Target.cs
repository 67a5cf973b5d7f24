/*
 * Base class of every drive component. The constructor requires a driver with at least one servo
 * axis and takes the component name from the TargetDescription attribute. When a name is found, it
 * also hooks Refresh to the driver's connect-type change event. Subclasses override the three init
 * phases and Refresh, and the base versions do nothing.
 */
using System;
using System.Linq;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 控制系统的组件
    /// </summary>
    public abstract class Target
    {
        /// <summary>
        /// 标识创建状态
        /// </summary>
        public DateTime DateTime { get; } = DateTime.Now;
        /// <summary>
        /// 是否正常加载
        /// </summary>
        public bool IsLoad { get; }
        /// <summary>
        /// 组件名称
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// 对应的配置
        /// 在建模型的时候把配置也取好保存起来，后续读驱动器时就通过model对读到的字段赋值就行了
        /// </summary>
        public AbstractBaseConfig Config { get; protected set; }
        /// <summary>
        /// 驱动器实例
        /// </summary>
        public Driver Driver { get; }

        public Target(Driver driver)
        {
            Driver = driver ?? throw new ArgumentNullException("driver不能为空", (Exception)null);
            IsLoad = true;
            // Thrown after the driver is stored, so no component can be built for a driver without
            // axes.
            if (driver.ServoAxes == null || driver.ServoAxes.Count == 0)
            {
                throw new CustomException("驱动器轴数为0！");
            }
            // Only the first TargetDescription found is used, inherited ones included.
            TargetDescriptionAttribute descriptAttribute = GetType().GetCustomAttributes(true).FirstOrDefault((obj) => obj is TargetDescriptionAttribute) as TargetDescriptionAttribute;
            Name = descriptAttribute?.TargetName;
            // An unnamed component is only logged, not rejected, but it is never subscribed for
            // refresh.
            if (string.IsNullOrWhiteSpace(Name))
            {
                LogHelper.Error("初始化组件失败", $"{GetType().FullName}组件未命名");
            }
            else
            {
                driver.OnConnectTypeChanged += Refresh;//订阅组件刷新事件
            }
        }
        /// <summary>
        /// 所有组件都创建完毕后执行的初始化操作
        /// </summary>
        public virtual void PrimaryInit()
        {

        }
        /// <summary>
        /// 二次初始化（组件之间的依赖）
        /// </summary>
        public virtual void SecondaryInit()
        {

        }
        /// <summary>
        /// 最后阶段初始化（配置的对齐）
        /// </summary>
        public virtual void FinallyInit()
        {

        }
        /// <summary>
        /// 刷新组件
        /// </summary>
        public virtual void Refresh()
        {

        }
    }
}
