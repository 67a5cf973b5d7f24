/*
 * Reads and writes a drive's parameters as two groups: normal parameters and EtherCAT
 * object-dictionary entries, each sent to its matching communicator call. PrimaryInit builds the
 * Parameters list from the configuration, normal entries first and object entries after them.
 * ReadEEPValues, ReadInfoValues and WriteMultipleParams split their input by runtime type and turn
 * each group into ParameterInfo records. They return true only when every group succeeds, and an
 * empty group counts as success without any call. Object-dictionary reads and writes run only when
 * the drive communicates over EtherCAT, and axis-wide rollback and flush use the same flag to
 * choose one protocol.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 参数
    /// </summary>
    [TargetDescription("Param", "parameter")]
    public class ParameterTarget : BaseParamTarget
    {
        /// <summary>
        /// 组件描述
        /// </summary>
        public override string Description => Lang.GetText("parameter");
        /// <summary>
        /// 获取具体轴参数的配置信息
        /// </summary>
        public ParameterConfig Config => base.Config as ParameterConfig;
        /// <summary>
        /// 是否EtherCAT
        /// </summary>
        public bool IsEtherCAT { get; }

        public ParameterTarget(Driver driver) : base(driver)
        {
            // Config must be set here: the typed Config property casts base.Config with as, so it
            // yields null for any other config type.
            base.Config = new ParameterConfig(Driver.DriveModel);
            // Evaluated once at construction and never recomputed, because the property has no
            // setter.
            IsEtherCAT = Driver.DriveModel.Comm.Type == CommType.EtherCAT;

        }
        /// <summary>
        /// 初始化参数配置
        /// </summary>
        public override void PrimaryInit()
        {
            Management.SetExpressions(Config.ExtraConditions);//非常重要，当读取参数之前，解析表达式
            // Each configured entry becomes a Parameter bound to this driver, and the EtherCAT
            // list is built the same way with the derived type.
            Parameter[] prConfigs = Config.PrConfigs.Select(config => new Parameter(config) { Driver = Driver }).ToArray();
            EtherCATParameter[] ecConfigs = Config.EcConfigs.Select(config => new EtherCATParameter(config) { Driver = Driver }).ToArray();
            // Normal parameters come first in the combined array, with object entries after them.
            this.Parameters = prConfigs.Concat(ecConfigs).ToArray();
        }
        /// <summary>
        /// 读取内存值
        /// </summary>
        public bool ReadRAMValues(IEnumerable<Parameter> parameters, ExecuteMode mode)
        {
            // Only parameters of type Normal are read from RAM. If none remain, the method returns
            // true without calling the communicator.
            ParameterInfo[] infos = parameters.Where(p => p.Type == ParameterType.Normal).Select(p => new ParameterInfo { Axis = p.Axis, Index = p.Index, SubIndex = p.SubIndex }).ToArray();
            return infos.Length == 0 || Driver.Communicator.ReadParametersRAMValue(infos, mode);
        }
        /// <summary>
        /// 读取eep值
        /// </summary>
        public override bool ReadEEPValues(IEnumerable<Parameter> parameters, ExecuteMode mode, bool init)
        {
            // Split by runtime type: anything that is an EtherCATParameter goes down the object
            // path.
            EtherCATParameter[] ecParams = parameters.OfType<EtherCATParameter>().ToArray();
            // Except is a set operation, so it also collapses duplicate normal parameters into
            // one.
            Parameter[] prParams = parameters.Except(ecParams).ToArray();

            // The && short-circuits: if the normal read fails, object values are not read and
            // false is returned.
            return ReadParameterEEPValues(prParams, mode, init) && ReadObjectValues(ecParams, mode, init);
        }
        /// <summary>
        /// 读取【普通参数】的eep值
        /// </summary>
        bool ReadParameterEEPValues(Parameter[] parameters, ExecuteMode mode, bool init)
        {
            // The init flag reaches the communicator through Tag.
            ParameterInfo[] infos = parameters.Select(p => new ParameterInfo { Axis = p.Axis, Index = p.Index, SubIndex = p.SubIndex, Tag = init }).ToArray();
            return infos.Length == 0 || Driver.Communicator.ReadParametersEEPValue(infos, mode);
        }
        /// <summary>
        /// 读取【对象字典】的eep值
        /// </summary>
        bool ReadObjectValues(EtherCATParameter[] parameters, ExecuteMode mode, bool init)
        {
            ParameterInfo[] infos = parameters.Select(p => new ParameterInfo { Axis = p.Axis, Index = p.Index, SubIndex = p.SubIndex, DataLength = p.DataLength, Tag = init }).ToArray();
            // On a non-EtherCAT drive, object entries are skipped and the result counts as
            // success.
            return !IsEtherCAT || infos.Length == 0 || Driver.Communicator.ReadObjectsValue(infos, mode);
        }

        /// <summary>
        /// 读取参数的属性和默认值
        /// </summary>
        public override bool ReadInfoValues(IEnumerable<Parameter> parameters, ExecuteMode mode)
        {
            EtherCATParameter[] ecParams = parameters.OfType<EtherCATParameter>().ToArray();
            Parameter[] prParams = parameters.Except(ecParams).ToArray();

            return ReadParameterInfoValues(prParams, mode) && ReadObjectInfoValues(ecParams, mode);
        }

        /// <summary>
        /// 读取【普通参数】的属性和默认值
        /// </summary>
        /// <returns></returns>
        bool ReadParameterInfoValues(Parameter[] parameters, ExecuteMode mode)
        {
            ParameterInfo[] infos = parameters.Select(p => new ParameterInfo { Axis = p.Axis, Index = p.Index, SubIndex = p.SubIndex }).ToArray();
            // Default values are read only if the property read succeeds. && binds tighter than
            // ||, so an empty list still returns true first.
            return infos.Length == 0 || Driver.Communicator.ReadParametersProperty(infos, mode) && Driver.Communicator.ReadParametersDEFValue(infos, mode);
        }
        /// <summary>
        /// 读取【对象字典】的属性和默认值
        /// </summary>
        bool ReadObjectInfoValues(EtherCATParameter[] parameters, ExecuteMode mode)
        {
            // Objects wider than 4 bytes get no property read, so DataLength 8 is filtered out
            // while 4 passes.
            ParameterInfo[] infos = parameters.Where(p => p.DataLength <= 4).Select(p => new ParameterInfo { Axis = p.Axis, Index = p.Index, SubIndex = p.SubIndex, DataLength = p.DataLength }).ToArray();
            return !IsEtherCAT || infos.Length == 0 || Driver.Communicator.ReadObjectsProperty(infos, mode);
        }
        /// <summary>
        /// 写入参数配置到eep
        /// </summary>
        public override bool WriteMultipleParams(IEnumerable<Parameter> parameters, ExecuteMode mode)
        {
            EtherCATParameter[] ecParams = parameters.OfType<EtherCATParameter>().ToArray();
            Parameter[] prParams = parameters.Except(ecParams).ToArray();

            return WriteParametersValue(prParams, mode) && WriteObjectsValue(ecParams, mode);
        }
        /// <summary>
        /// 写入【普通参数】的配置到eep
        /// </summary>
        bool WriteParametersValue(IEnumerable<Parameter> parameters, ExecuteMode mode)
        {
            // Read-only parameters are filtered out, so a list holding only read-only ones returns
            // true with nothing written.
            ParameterInfo[] infos = parameters.Where(p => !ParameterUtil.IsReadOnly(p)).Select(p => new ParameterInfo { Axis = p.Axis, Index = p.Index, SubIndex = p.SubIndex, EEPValue = p.EEPValue }).ToArray();
            return infos.Length == 0 || Driver.Communicator.WriteParametersValue(infos, mode);
        }
        /// <summary>
        /// 写入【对象字典】的配置到eep
        /// </summary>
        bool WriteObjectsValue(IEnumerable<EtherCATParameter> parameters, ExecuteMode mode)
        {
            // Object writes also carry DataLength, which the normal parameter write leaves unset.
            ParameterInfo[] infos = parameters.Where(p => !ParameterUtil.IsReadOnly(p)).Select(p => new ParameterInfo { Axis = p.Axis, Index = p.Index, SubIndex = p.SubIndex, DataLength = p.DataLength, EEPValue = p.EEPValue }).ToArray();
            return !IsEtherCAT || infos.Length == 0 || Driver.Communicator.WriteObjectsValue(infos, mode);
        }

        /// <summary>
        /// 回滚一个轴的所有参数
        /// </summary>
        public override bool RollBackParam(byte axis, ExecuteMode mode, out int code)
        {
            // Resets every parameter of the axis at once: the object call on EtherCAT drives, the
            // parameter call otherwise. code comes straight from the communicator.
            return IsEtherCAT ?
                 Driver.Communicator.ResetObjectsValue(axis, mode, out code) :
                 Driver.Communicator.ResetParametersValue(axis, mode, out code);
        }
        /// <summary>
        /// 保存一个轴的所有参数（默认为EEP）
        /// </summary>
        public override bool FlushToEEP(byte axis, ExecuteMode mode)
        {
            // Saves all values of the axis rather than a chosen list, choosing the call by
            // IsEtherCAT as rollback does.
            return IsEtherCAT ?
                Driver.Communicator.FlushObjectsToEEP(axis, mode) :
                Driver.Communicator.FlushParametersValueToEEP(axis, mode);
        }

        /// <summary>
        /// 根据地址读取
        /// </summary>
        public bool ReadFromAddress(byte type, uint address, out int value)
        {
            return Driver.Communicator.ReadParameterValueFromAddress(type, address, out value);
        }

        /// <summary>
        /// 根据地址写入
        /// </summary>
        public bool WriteToAddress(byte type, uint address, int value)
        {
            return Driver.Communicator.WriteParameterValueToAddress(type, address, value);
        }
    }
}
