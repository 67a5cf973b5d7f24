/*
 * Builds monitor views of a servo driver's data: parameter lists filtered per axis, and per-axis
 * lists of pin and control-function items that wrap objects held by AppService.PinTarget. Each
 * item list is built on the first read of its property and kept in a string-keyed cache, so later
 * reads return the same list objects. UpdateMonitorItems copies current pin values and function
 * enable states from the wrapped originals into those cached items, so displayed values refresh
 * without the lists being rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 面板数据显示目标
    /// </summary>
    [TargetDescription("Monitor", new[] { "monitor" })]
    public class MonitorTarget : Target<MonitorConfig>
    {
        /// <summary>
        /// 监视管理器
        /// </summary>
        public MonitorManagement Management { get; set; }

        // Maps a property name such as "PinsIn" to its built item array; entries are never
        // replaced or removed here.
        private Dictionary<string, Object> Caches = new Dictionary<string, object>();

        public MonitorTarget(Driver driver) : base(driver) { }

        public override void PrimaryInit()
        {
            // Config and Driver.DriveModel must already be set when this runs, because the manager
            // is given the model's servo axis count and the configured items.
            this.Management = new MonitorManagement(this.Driver.DriveModel.ServoAxisNum, this.Config.Items);
        }
        public override void SecondaryInit()
        {
            var pinTarget = AppService.PinTarget;
        }

        /// <summary>
        /// 获取选中轴的监视参数
        /// </summary>
        public List<Parameter> GetMonitorParameters(byte axis)
        {
            // With no PrIndexes configured the result is empty. Otherwise it keeps parameters
            // whose axis matches, whose PrIndex is listed, and that are neither invisible nor
            // external, so a GainEstimateParameter, external by default, is left out.
            return Config.PrIndexes == null ? new List<Parameter>() : AppService.ParameterTarget.EffectiveParameters.Where(p => ((IParameter)p).Axis == axis && Array.IndexOf(Config.PrIndexes, ((IParameter)p).PrIndex) >= 0 && !ParameterUtil.IsInvisible(p) && !p.IsExternal).ToList();
        }
        //控制功能输入选项
        public List<MonitorItemFunc>[] FunctionIn => GetMonitorItems(this, MonitorFunc, "FunctionIn", AppService.PinTarget.FunctionIn);

        //控制功能输出选项
        public List<MonitorItemFunc>[] FunctionOut => GetMonitorItems(this, MonitorFunc, "FunctionOut", AppService.PinTarget.FunctionOut);

        //Pin输入选项
        public List<MonitorItemPin>[] PinsIn => GetMonitorItems(this, MonitorPin, "PinsIn", Direction.In);

        //Pin输出选项
        public List<MonitorItemPin>[] PinsOut => GetMonitorItems(this, MonitorPin, "PinsOut", Direction.Out);

        //全部Pin选项
        public List<MonitorItemPin>[] PinsAll => GetMonitorItems(this, MonitorPinAll, "PinsAll", 0);
        // Each property read goes through the cache, so the loops write into the same item objects
        // callers already hold; a list not yet built is created on this first read before it is
        // updated.
        public void UpdateMonitorItems()
        {
            for (var i = 0; i < PinsIn.Length; i++)//输入端口选项
            {
                foreach (var pin in PinsIn[i])
                {
                    pin.Value = pin.OriginalPin.Value;
                }
            }
            for (var i = 0; i < PinsOut.Length; i++)//输出端口选项
            {
                foreach (var pin in PinsOut[i])
                {
                    pin.Value = pin.OriginalPin.Value;
                }
            }
            for (var i = 0; i < FunctionIn.Length; i++)//输入功能选项
            {
                foreach (var fn in FunctionIn[i])
                {
                    fn.Value = fn.OrigFunc.Enable;
                }
            }
            for (var i = 0; i < FunctionOut.Length; i++)//输出功能选项
            {
                foreach (var fn in FunctionOut[i])
                {
                    fn.Value = fn.OrigFunc.Enable;
                }
            }
        }

        // result[i] wraps the functions of resource[i], so the array has one list per resource
        // entry in the same order.
        private List<MonitorItemFunc>[] MonitorFunc(Target target, IList<List<Function>> resource)
        {
            var result = new List<MonitorItemFunc>[resource.Count()];
            for (int i = 0; i < resource.Count(); i++)
            {
                result[i] = Construct(target, resource[i]).ToList();
            }
            return result;
        }

        // Yields items lazily; MonitorFunc calls ToList so the items exist before they are cached.
        private IEnumerable<MonitorItemFunc> Construct(Target target, IEnumerable<Function> funcs)
        {
            foreach (var fn in funcs)
            {
                yield return new MonitorItemFunc
                {
                    Target = target,
                    Index = fn.Index,
                    Name = fn.FuncCode.Name,
                    Token = fn.FuncCode.Token,
                    Value = fn.Enable,
                    Descript = fn.FuncCode.Name,
                    OrigFunc = fn
                };
            }
        }

        // Builds one list per servo axis from PinTarget.Pins[axis], keeping only pins of the given
        // direction, and needs Pins to have at least ServoAxisNum entries.
        private List<MonitorItemPin>[] MonitorPin(Target target, Direction direction)
        {
            var result = new List<MonitorItemPin>[this.Driver.ServoAxisNum];
            for (int i = 0; i < this.Driver.ServoAxisNum; i++)
            {
                result[i] = AppService.PinTarget.Pins[i].Where(pin => pin.Direction == direction).Select(pin => new MonitorItemPin
                {
                    Target = target,
                    OriginalPin = pin,
                    Value = pin.Value,
                    Index = pin.Index
                }).ToList();
            }
            return result;
        }

        // Like MonitorPin, but takes every pin of each axis whatever its direction, and records
        // the axis number on each item instead of the pin index.
        private List<MonitorItemPin>[] MonitorPinAll(Target target, int unused)
        {
            var result = new List<MonitorItemPin>[this.Driver.ServoAxisNum];
            for (int axis = 0; axis < this.Driver.ServoAxisNum; axis++)
            {
                result[axis] = AppService.PinTarget.Pins[axis].Select(pin => new MonitorItemPin
                {
                    Target = target,
                    OriginalPin = pin,
                    Value = pin.Value,
                    Axis = (byte)axis
                }).ToList();
            }
            return result;
        }

        // The first read of PinsOut runs MonitorPin with Direction.Out and stores the array; every
        // later read returns that stored array, and param is then ignored.
        private TResult GetMonitorItems<T, TResult>(Target target, Func<Target, T, TResult> func, String key, T param) where TResult : class
        {
            Object value;
            if (!Caches.TryGetValue(key, out value))
            {
                Caches.Add(key, func(target, param));
            }
            // The as cast yields null if the value under key has another type, so each key must
            // stay tied to one result type.
            return Caches[key] as TResult;
        }
    }
}
