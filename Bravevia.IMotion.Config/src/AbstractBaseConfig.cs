/*
 * Reads configuration through a shared data provider and hands the result to subclasses. A
 * subclass passes a drive model item and one or more classification names. Analyse asks the
 * provider for the tables of those classifications, filtered by the model id when one exists, and
 * gives the DataSet to the subclass's Extract. A failure while loading or extracting is logged and
 * not rethrown, so properties set by an earlier Extract keep their values.
 */
using System;
using System.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Config
{
    public abstract class AbstractBaseConfig
    {
        static IDataProvider dataProvider;
        /// <summary>
        /// 数据源
        /// </summary>
        public static IDataProvider DataProvider
        {
            // If nothing was assigned, the first read falls back to the SQLite provider's
            // instance. The field is static, so every config subclass shares one provider.
            get => dataProvider ?? (dataProvider = SqliteDataProvider.Instance);
            set => dataProvider = value;
        }
        /// <summary>
        /// 驱动器类型
        /// </summary>
        public DriveConfigItem DriveModel
        {
            get;
            private set;
        }
        /// <summary>
        /// 驱动器类型字符串
        /// </summary>
        public string DriveModelStr
        {
            get;
            private set;
        }
        public string[] Classifications
        {
            get;
            private set;
        }
        public AbstractBaseConfig(DriveConfigItem driveModel, params string[] classifications)
        {
            DriveModel = driveModel;
            DriveModelStr = driveModel?.OriginalModel;
            Classifications = classifications;
        }
        /// <summary>
        /// 解析
        /// </summary>
        public void Analyse()
        {
            try
            {
                // A null drive item, or an empty model id, loads the classifications without a
                // model filter.
                string mid = DriveModel?.Model.Id;
                DataSet dataSetTmp = string.IsNullOrEmpty(mid) ? DataProvider.LoadData(Classifications) : DataProvider.LoadData(Classifications, mid);
                Extract(dataSetTmp);
            }
            catch (Exception ex)
            {
                string msg = $"Failed to read config. Type:{GetType().Name};Item:{string.Join(",", Classifications)};Model:{DriveModelStr};Message:{ex.Message + ex.StackTrace};";
                LogHelper.Error(msg, LogLevel.Error);
            }
        }
        public abstract void Extract(DataSet dataSet);

    }
}
