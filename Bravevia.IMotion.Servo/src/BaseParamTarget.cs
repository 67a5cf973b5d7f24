/*
 * Keeps a driver's parameter list and the values read back for it, and leaves the bus traffic to
 * subclasses through five abstract read, write, rollback and flush methods. Refresh resets each
 * parameter's status and loads the driver's identity and enabled parameters into Management. It
 * then either asks a real, open, normal-mode driver for EEPROM values and property info, or fills
 * every value slot from the defaults on a simulated driver. Replies come back through the
 * Driver_On handlers, which match ParameterInfo records to parameters, update them and raise the
 * matching public event. Parameters must be assigned before Refresh or any lookup, since every
 * member here enumerates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 驱动器 [参数(伺服参数， SDO参数， 大动量参数)] 的数据通讯抽象类
    /// </summary>
    public abstract class BaseParamTarget : Target
    {
        public event EventHandler<ParameterEventArgs<ParameterInfo[]>> OnParamWrited;
        public event EventHandler<ParameterEventArgs<ParameterInfo[]>> OnPropertyRead;
        public event EventHandler<ParameterEventArgs<ParameterInfo[]>> OnRAMValueRead;
        public event EventHandler<ParameterEventArgs<ParameterInfo[]>> OnEEPValueRead;
        public event EventHandler<ParameterEventArgs<ParameterInfo[]>> OnDEFValueRead;


        public Parameter[] Parameters { get; protected set; }
        /// <summary>
        /// A new filtered array is built on every access, so each use in Refresh sees the current
        /// Enabled flags.
        /// </summary>
        public Parameter[] EffectiveParameters => Parameters.Where(p => p.Enabled).ToArray();

        public ParameterManagement Management { get; } = new ParameterManagement();

        public abstract string Description { get; }

        protected BaseParamTarget(Driver driver) : base(driver)
        {
        }

        public override void Refresh()
        {
            // Clears any failure left by an earlier write; Driver_OnParamWrited sets Status again
            // from each reply.
            Array.ForEach(Parameters, p => p.Status = CommunicationStatus.Success);

            Management.SetAxes(Driver.AllAxes.ToList());
            Management.FPGAVersion = Driver.FpgaVersion;
            Management.DSPVersion = Driver.DspVersion;
            Management.DriveModel = Driver.OriginalModel;
            Management.Source = ParameterSource.ServoDriver;
            Management.SetParameters(EffectiveParameters.ToList());

            // Only a real, open driver in Normal mode is queried, and the EEPROM read passes init
            // true. A closed real driver, or one in another mode, gets no read and keeps its old
            // values.
            if (Driver.DeviceType != DeviceType.Simu && Driver.IsOpen && Driver.Mode == DriverMode.Normal)
            {
                ReadEEPValues(EffectiveParameters, ExecuteMode.Low, true);
                ReadInfoValues(EffectiveParameters, ExecuteMode.Low);
            }
            else if (Driver.DeviceType == DeviceType.Simu)
            {
                Array.ForEach(EffectiveParameters, p =>
                {
                    // The chained assignment copies DEFValue into RAMValue, InitialValue and
                    // EEPValue, so a simulated parameter starts with nothing changed.
                    p.EEPValue = p.InitialValue = p.RAMValue = p.DEFValue;
                    p.ReadedState = ParameterReadedStatus.AllReaded;
                });
            }
        }
        /// <summary>
        /// The join keeps the order of EffectiveParameters and yields a parameter once per matching
        /// entry in axes, so axes {1, 1} returns each axis-1 parameter twice.
        /// </summary>
        public List<Parameter> GetParameters(List<byte> axes)
        {
            var parameters =
                EffectiveParameters.Join(axes, parameter => parameter.Axis, axis => axis,
                    (parameter, axis) => parameter).ToList();
            return parameters;
        }
        /// <summary>
        /// The match is on index and sub-index only, so one pair returns that parameter on every
        /// axis. This searches all Parameters, disabled ones included, unlike GetParameters.
        /// </summary>
        public List<Parameter> FilterParameters(IEnumerable<(int Index, int SubIndex)> indexes)
        {
            return Parameters.Join(indexes, p => (p.Index, p.SubIndex), p => (p.Index, p.SubIndex),
                (p, q) => p).ToList();
        }
        public List<Parameter> FilterParameters(IEnumerable<(byte Axis, int Index, int SubIndex)> indexes)
        {
            // Adds the axis to the key and also searches disabled parameters.
            return Parameters.Join(indexes, p => (p.Axis, p.Index, p.SubIndex), p => (p.Axis, p.Index, p.SubIndex),
                (p, q) => p).ToList();
        }
        public List<Parameter> FilterParameters(IEnumerable<Parameter> parameters)
        {
            // Matches by key and returns this target's own instances, not the ones passed in.
            return Parameters.Join(parameters, p => (p.Axis, p.Index, p.SubIndex), p => (p.Axis, p.Index, p.SubIndex),
                (p, _) => p).ToList();
        }
        public Parameter GetParameter(byte axis, int actualIndex, int actualSubIndex)
        {
            // Returns null when no enabled parameter has this axis, index and sub-index.
            return EffectiveParameters.FirstOrDefault(p => p.Axis == axis && p.Index == actualIndex && p.SubIndex == actualSubIndex);
        }
        public List<Parameter> GetDirtyParameters(List<byte> axes)
        {
            // Only enabled, writable parameters with Dirty set are returned.
            return GetParameters(axes)
                .Where(p => !ParameterUtil.IsReadOnly(p) && p.Dirty)
                .ToList();
        }
        public void ReadEEPValues(byte axis, ExecuteMode mode, bool init)
        {
            var parameters = EffectiveParameters.Where(p => p.Axis == axis).ToArray();
            ReadEEPValues(parameters, mode, init);
        }
        public void ReadEEPValues(byte axis, Func<Parameter, bool> predicate, ExecuteMode mode, bool init)
        {
            var parameters = EffectiveParameters.Where(p => p.Axis == axis).Where(predicate).ToArray();
            ReadEEPValues(parameters, mode, init);
        }
        public void ReadInfoValues(byte axis, ExecuteMode mode)
        {
            var parameters = EffectiveParameters.Where(p => p.Axis == axis).ToArray();
            ReadInfoValues(parameters, mode);
        }
        public void ReadInfoValues(byte axis, Func<Parameter, bool> predicate, ExecuteMode mode)
        {
            var parameters = EffectiveParameters.Where(p => p.Axis == axis).Where(predicate).ToArray();
            ReadInfoValues(parameters, mode);
        }

        public bool Save(byte axis, ExecuteMode mode)
        {
            var parameters = GetDirtyParameters(new List<byte> { axis });
            // The non-short-circuit & makes the flush run even when the write fails, and even with
            // no dirty parameters. The result is true only if both succeed.
            return WriteMultipleParams(parameters, mode) & FlushToEEP(axis, mode);
        }
        #region abstract methods

        public abstract bool ReadEEPValues(IEnumerable<Parameter> parameters, ExecuteMode mode, bool init);
        public abstract bool WriteMultipleParams(IEnumerable<Parameter> parameters, ExecuteMode mode);
        public abstract bool ReadInfoValues(IEnumerable<Parameter> parameters, ExecuteMode mode);
        public abstract bool RollBackParam(byte axis, ExecuteMode mode, out int code);
        public abstract bool FlushToEEP(byte axis, ExecuteMode mode);
        #endregion

        #region comm evnet handles
        public void Driver_OnPropertyRead(ParameterType type, params ParameterInfo[] infos)
        {
            // Property replies are matched without the axis, so one reply updates the parameter on
            // every axis. The event still carries all infos, including ones that matched nothing.
            var parameters = FilterByFunc(infos);
            foreach (var (parameter, info) in parameters)
            {
                parameter.InitPropertyInfo(info);
            }

            OnPropertyRead?.Invoke(this, new ParameterEventArgs<ParameterInfo[]>(type, infos));
        }
        public void Driver_OnRamValueRead(ParameterType type, params ParameterInfo[] infos)
        {
            // Value replies match on axis, index and sub-index.
            var parameters = FilterByIndex(infos);
            foreach (var (parameter, info) in parameters)
            {
                parameter.InitRAMValue(info);
            }

            OnRAMValueRead?.Invoke(this, new ParameterEventArgs<ParameterInfo[]>(type, infos));
        }
        public void Driver_OnEEPValueRead(ParameterType type, params ParameterInfo[] infos)
        {
            var parameters = FilterByIndex(infos);
            foreach (var (parameter, info) in parameters)
            {
                parameter.InitEEPValue(info);
            }

            OnEEPValueRead?.Invoke(this, new ParameterEventArgs<ParameterInfo[]>(type, infos));
        }
        /// <summary>
        /// After a flush, every parameter of this type on the axis takes its EEPValue as
        /// InitialValue, disabled ones included. No event is raised.
        /// </summary>
        public void Driver_OnEEPFlushed(ParameterType type, byte axis)
        {
            var parameters =
                Parameters.Where(p => p.Type == type && p.Axis == axis);
            foreach (var parameter in parameters)
            {
                parameter.InitialValue = parameter.EEPValue;
            }
        }
        public void Driver_OnDefValueRead(ParameterType type, params ParameterInfo[] infos)
        {
            // Default values are matched like properties, across all axes.
            var parameters = FilterByFunc(infos);
            foreach (var (parameter, info) in parameters)
            {
                parameter.InitDEFValue(info);
            }

            OnDEFValueRead?.Invoke(this, new ParameterEventArgs<ParameterInfo[]>(type, infos));
        }
        public void Driver_OnParamWrited(ParameterType type, params ParameterInfo[] infos)
        {
            var parameters = FilterByIndex(infos);
            foreach (var (parameter, info) in parameters)
            {
                // The reply's raw status is cast straight to CommunicationStatus.
                parameter.Status = (CommunicationStatus)info.Status;
            }

            OnParamWrited?.Invoke(this, new ParameterEventArgs<ParameterInfo[]>(type, infos));
        }
        private IEnumerable<(Parameter parameter, ParameterInfo info)> FilterByFunc(IEnumerable<ParameterInfo> infos)
        {
            // ToList fixes the matches before the caller's loop updates the parameters.
            return Parameters
                .Join(infos, p => (p.Index, p.SubIndex), p => (p.Index, p.SubIndex), (p, q) => (p, q)).ToList();
        }
        private IEnumerable<(Parameter parameter, ParameterInfo info)> FilterByIndex(IEnumerable<ParameterInfo> infos)
        {
            return Parameters
                .Join(infos, p => (p.Axis, p.Index, p.SubIndex), p => (p.Axis, p.Index, p.SubIndex), (p, q) => (p, q)).ToList();
        }
        #endregion
    }
}
