/*
 * Declares the source that returns configuration tables as a DataSet, optionally narrowed to one
 * model.
 */
using System.Data;

namespace Bravevia.IMotion.Config
{
    /// <summary>
    /// 配置数据源
    /// </summary>
    public interface IDataProvider
    {
        DataSet LoadData(string[] classifications);

        /// <summary>
        /// 按型号（含继承链）过滤后的数据
        /// </summary>
        DataSet LoadData(string[] classifications, string mid);
    }
}
