/*
 * Loads the EtherCAT object dictionary for a drive model by taking the Info_EC and Description_EC
 * tables from the data set and handing them to the parameter configuration's object parser.
 */
using System.Data;
using Bravevia.IMotion.Config;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 对象字典配置：驱动器型号的 ObjectDictionary 表（Info_EC、Description_EC），与参数配置的对象字典同样解析
    /// </summary>
    public class EtherCATConfig : AbstractBaseConfig
    {
        /// <summary>
        /// 对象字典信息
        /// </summary>
        public EtherCATParameterConfigItem[] EcConfigs { get; private set; }

        public EtherCATConfig(DriveConfigItem model) : base(model, "ObjectDictionary") { }

        public override void Extract(DataSet dataSet)
        {
            // A fresh ParameterConfig for the same model does the parsing. A missing table reaches
            // it as null.
            EcConfigs = new ParameterConfig(DriveModel).InitObjectInfos(dataSet.Tables["Info_EC"], dataSet.Tables["Description_EC"]);
        }
    }
}
