/*
 * Keeps the single current servo driver and builds the named targets that work against it.
 * Initialize, InitializeSimu or the two-argument Initialize first calls Clear, then sets a new
 * Driver and loads the function names for the model. GetTarget and the typed accessors at the end
 * create and initialize targets on demand and cache them per name. Types are found once, by
 * scanning exported types for TargetDescriptionAttribute. SupportAny and SupportAll compare the
 * given names case-insensitively against the loaded function list, for example SupportAll("a","b")
 * is false when only "a" is loaded. Both return false while no driver is open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    public static class AppService
    {
        private static Driver driver;
        /// <summary>
        /// Function names supported by the current model and mode. InitFuncs fills it and Clear
        /// empties it, so a driver change always resets it.
        /// </summary>
        private static readonly List<string> allFuncs = new List<string>();
        public static event EventHandler DriverChanged;
        public static Driver Driver
        {
            get => driver;
            private set
            {
                // Assigning the same instance does nothing, so the driver is neither disposed nor
                // announced.
                if (driver == value)
                {
                    return;
                }
                // The outgoing driver is disposed before the new one is stored, so nobody may keep
                // using it after a replacement. DriverChanged fires with a null sender.
                driver?.Dispose();
                driver = value;
                DriverChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(Driver)));
            }
        }

        /// <summary>
        /// 加载驱动器所支持的功能
        /// </summary>
        public static void InitFuncs(string driverModel, bool isBoot)
        {
            // The list is emptied first, so an unknown model or a missing module list leaves
            // nothing supported. The model is looked up with every hyphen removed.
            allFuncs.Clear();
            DriveConfigItem driveModel = DriveConfig.GetDriveModel(driverModel.Replace("-", string.Empty));
            if (driveModel != null)
            {
                // Boot mode selects the boot module list; otherwise the normal list is used.
                string[] modules = isBoot ? driveModel.BootModules : driveModel.NormalModules;
                if (modules != null)
                {
                    allFuncs.AddRange(modules);
                }
            }
        }
        /// <summary>
        /// 检查某些功能是否可用
        /// </summary>
        public static bool SupportAny(params string[] functionNames) => Driver != null && Driver.IsOpen && functionNames.Intersect(allFuncs, StringComparer.OrdinalIgnoreCase).Any();
        /// <summary>
        /// 检查某些功能是否全部可用
        /// </summary>
        public static bool SupportAll(params string[] functionNames) => Driver != null && Driver.IsOpen && !functionNames.Except(allFuncs, StringComparer.OrdinalIgnoreCase).Any();

        /// <summary>
        /// Maps each target name to its type and the function names taken from its attribute. The
        /// static constructor fills it once.
        /// </summary>
        public static readonly Dictionary<string, (Type Type, string[] FunctionNames)> Types = new Dictionary<string, (Type Type, string[] FunctionNames)>();

        static AppService()
        {
            // At design time the scan is skipped, which leaves Types empty, so GetTarget can
            // create nothing.
            if (LicenseManager.UsageMode != LicenseUsageMode.Runtime)
            {
                return;
            }
            foreach (var type in AssemblyHelper.GetExportedTypes())
            {
                if (type.GetCustomAttribute(typeof(TargetDescriptionAttribute)) is TargetDescriptionAttribute tda)
                {
                    // A later type with the same target name overwrites an earlier one.
                    Types[tda.TargetName] = (type, tda.FunctionNames);
                }
            }
        }
        /// <summary>
        /// Targets built for the driver, keyed by name. Clear empties it.
        /// </summary>
        public static readonly Dictionary<string, Target> Targets = new Dictionary<string, Target>();
        public static Target[] GetTargets(params string[] names) => names.Select(p => GetTarget(p)).ToArray();
        public static Target GetTarget(string name)
        {
            try
            {
                if (Driver == null)
                {
                    return null;
                }
                // A cached target is reused only if it belongs to the current driver; otherwise a
                // new one is built and replaces the cache entry.
                if (Targets.TryGetValue(name, out Target target) && (target.Driver == Driver))
                {
                    return target;
                }
                // The target type must have a constructor that takes a Driver. Initialization runs
                // in a fixed order: config analysis, primary init, secondary init, then refresh.
                if (Types.TryGetValue(name, out var tuple) && Activator.CreateInstance(tuple.Type, Driver) is Target target1)
                {
                    // Cached before init, as upload handlers reach it through AppService while it
                    // initializes; a failed init takes it out again.
                    Targets[name] = target1;
                    try
                    {
                        target1.Config?.Analyse();
                        target1.PrimaryInit();
                        target1.SecondaryInit();
                        target1.Refresh();
                    }
                    catch
                    {
                        Targets.Remove(name);
                        throw;
                    }
                    return target1;
                }
                return null;
            }
            catch (Exception)
            {
                // Every failure ends here, including the init error rethrown above, so callers get
                // null instead of an exception.
                return null;
            }
        }
        public static T Target<T>() where T : Target
        {
            // The name comes from T's own attribute, so a type without TargetDescriptionAttribute
            // always yields null.
            if (typeof(T).GetCustomAttribute(typeof(TargetDescriptionAttribute)) is TargetDescriptionAttribute tda && (GetTarget(tda.TargetName) is T target))
            {
                return target;
            }
            return null;
        }
        public static bool Initialize(DeviceInfo deviceInfo)
        {
            // Clear disposes the old driver and drops its targets and functions before the new
            // driver is set.
            Clear();
            Driver = new Driver(deviceInfo);
            // A missing IsBoot value counts as normal mode.
            InitFuncs(deviceInfo.OriginalModel, deviceInfo.IsBoot.GetValueOrDefault());
            return true;
        }
        public static bool InitializeSimu(DriveConfigItem driverModel)
        {
            Clear();
            Driver = new Driver(driverModel);
            // A simulated driver always loads the normal module list.
            InitFuncs(driverModel.OriginalModel, false);
            return true;
        }
        public static bool Initialize(DeviceInfo deviceInfo, Driver driver)
        {
            if (driver != null && driver == AppService.driver)
            {
                // The connected driver is reused, so it is detached without being disposed.
                AppService.driver = null;
            }
            Clear();
            if (driver == null)
            {
                Driver = new Driver(deviceInfo);
            }
            else
            {
                Driver = driver;
                Driver.Initilize(deviceInfo);
            }
            InitFuncs(deviceInfo.OriginalModel, deviceInfo.IsBoot.GetValueOrDefault());
            return true;
        }
        /// <summary>
        /// 启动驱动器
        /// </summary>
        public static bool ReInitialize(this Driver driver)
        {
            if (Driver != null)
            {
                // Boot mode is read from the Mode flags. Each cached target is then refreshed in
                // place rather than rebuilt.
                InitFuncs(Driver.OriginalModel, Driver.Mode.HasFlag(DriverMode.Boot));
                foreach (var target in Targets.Values)
                {
                    target.Refresh();
                }
                return (true);
            }
            return (false);
        }
        public static void Clear()
        {
            // Setting Driver to null disposes the current driver through the property setter.
            Driver = null;
            Targets.Clear();
            allFuncs.Clear();
        }

        /// <summary>
        /// 获取当前参数目标
        /// </summary>
        public static ParameterTarget ParameterTarget => GetTarget("Param") as ParameterTarget;
        /// <summary>
        /// Each accessor creates its target on first use. It returns null when there is no driver,
        /// when creation fails, or when the object under that name is of another type.
        /// </summary>
        public static RegisterTarget RegisterTarget => GetTarget("Register") as RegisterTarget;
        public static FirmwareTarget FirmwareTarget => GetTarget("Firmware") as FirmwareTarget;
        public static BaseTarget BaseTarget => GetTarget("Base") as BaseTarget;
        public static WaveMonitorTarget WaveTarget => GetTarget("WaveMonitor") as WaveMonitorTarget;
        public static TrialRunTarget TrialRunTarget => GetTarget("TrialRun") as TrialRunTarget;
        public static MotorFuncTarget MotorTarget => GetTarget("MotorFunc") as MotorFuncTarget;
        public static AlarmTarget AlarmTarget => GetTarget("Message") as AlarmTarget;
        public static MonitorTarget MonitorTarget => GetTarget("Monitor") as MonitorTarget;
        public static PinTarget PinTarget => GetTarget("IOFunc") as PinTarget;
        public static GainTarget GainTarget => GetTarget("Gain") as GainTarget;
        public static FFTAnalysisTarget FFTTarget => GetTarget("FftAnalysis") as FFTAnalysisTarget;
    }
}
