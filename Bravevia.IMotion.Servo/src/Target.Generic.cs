/*
 * Gives a function target a configuration object of type T built from the driver's model. The
 * constructor scans T's public constructors by reflection and invokes the first one whose only
 * parameter is a DriveConfigItem, passing driver.DriveModel. It stores the result through Config,
 * which reads and writes the base target's configuration and casts it back to T with as, so a
 * configuration of another type reads as null.
 */
using System.Reflection;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Lib;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Servo;



namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// S轴功能目标抽象类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class Target<T> : Target where T : AbstractBaseConfig
    {
        /// <summary>
        /// 获取或设置驱动配置
        /// </summary>
        public new T Config
        {
            get { return base.Config as T; }
            set { base.Config = value; }
        }

        /// <summary>
        /// 初始化S轴功能目标抽象对象
        /// </summary>
        /// <param name="driver">当前所属驱动器</param>
        protected Target(Driver driver)
            : base(driver)
        {
            var constructors = typeof(T).GetConstructors();
            foreach (var constructor in constructors)
            {
                var paraInfos = constructor.GetParameters();
                if (paraInfos.Length != 1 || paraInfos[0].ParameterType != typeof(DriveConfigItem)) continue;
                Config = constructor.Invoke(new object[] { driver.DriveModel }) as T;
                break;
            }
        }

    }
}
