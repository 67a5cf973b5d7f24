/*
 * Maps a driver's EtherCAT object dictionary onto BaseParamTarget. Each request turns parameters
 * into ParameterInfo records and passes them to the driver's communicator. PrimaryInit builds a
 * fresh parameter set from the config made in the constructor. SecondaryInit instead takes the
 * EtherCATParameter instances of AppService.ParameterTarget, so both targets share the same
 * objects and see each other's updates.
 */
using System.Collections.Generic;
using System.Linq;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{


    /// <summary>
    /// EtherCAT 驱动器 对象参数管理
    /// </summary>
    [TargetDescription("ObjectParam", "objectparam")]
    public class ObjectParamTarget : BaseParamTarget
    {
        public override string Description => Lang.GetText("object dictionary");

        /// <summary>
        /// Hides the base property; the as-cast gives null if the base Config is not an
        /// EtherCATConfig.
        /// </summary>
        public EtherCATConfig Config => base.Config as EtherCATConfig;
        public ObjectParamTarget(Driver driver) : base(driver)
        {
            // Must be set here because PrimaryInit reads EcConfigs from it.
            base.Config = new EtherCATConfig(Driver.DriveModel);
        }

        public override void PrimaryInit()
        {
            // Each config entry becomes one parameter bound to this driver and marked not
            // external.
            var parameters = Config.EcConfigs.Select(p => new EtherCATParameter(p)
            {
                Driver = Driver,
                IsExternal = false
            }).ToArray();
            Parameters = parameters;
        }
        public override void SecondaryInit()
        {
            var target = AppService.ParameterTarget;
            // The communicator reports every object reply to the parameter target, so this target works on its object parameters.
            Parameters = target.Parameters.OfType<EtherCATParameter>().ToArray();
        }


        #region implements of BaseParamTarget
        public override bool ReadEEPValues(IEnumerable<Parameter> parameters, ExecuteMode cycle, bool init)
        {
            // Tag carries the init flag into each request. The query is lazy and is only built
            // when the communicator enumerates it.
            var parameterInfos = parameters.Select(p => new ParameterInfo
            {
                Axis = p.Axis,
                Index = p.Index,
                SubIndex = p.SubIndex,
                DataLength = p.DataLength,
                Tag = init
            });
            return Driver.Communicator.ReadObjectsValue(parameterInfos, cycle);
        }

        public override bool ReadInfoValues(IEnumerable<Parameter> parameters, ExecuteMode cycle)
        {
            // Only objects of at most four bytes are asked for property info; larger ones are
            // skipped.
            var byteParameters = parameters.Where(p => p.DataLength <= 4);

            var parameterInfos = byteParameters.Select(p => new ParameterInfo
            {
                Axis = p.Axis,
                Index = p.Index,
                SubIndex = p.SubIndex,
                DataLength = p.DataLength
            });
            return Driver.Communicator.ReadObjectsProperty(parameterInfos, cycle);
        }

        public override bool RollBackParam(byte axis, ExecuteMode mode, out int code)
        {
            return Driver.Communicator.ResetObjectsValue(axis, mode, out code);
        }

        public override bool WriteMultipleParams(IEnumerable<Parameter> parameters, ExecuteMode mode)
        {
            // Only writable EtherCATParameter items are sent, each with its EEPValue as the value
            // to write.
            var parameterInfos = parameters.OfType<EtherCATParameter>().Where(p => !ParameterUtil.IsReadOnly(p)).Select(p => new ParameterInfo
            {
                Axis = p.Axis,
                Index = p.Index,
                SubIndex = p.SubIndex,
                DataLength = p.DataLength,
                EEPValue = p.EEPValue
            }).ToArray();
            return Driver.Communicator.WriteObjectsValue(parameterInfos, mode);
        }

        public override bool FlushToEEP(byte axis, ExecuteMode mode)
        {
            // Flushes a whole axis, not a chosen set of objects.
            return Driver.Communicator.FlushObjectsToEEP(axis, mode);
        }
        #endregion
    }
}
