/*
 * Form base class that persists its Extra object as JSON in a Config folder under the application
 * base directory, in a file named after the runtime class. OnLoad reads the file into Extra before
 * the base Load event fires, so Load handlers already see the restored value; OnFormClosed writes
 * Extra back as indented JSON. The restored value is a JToken, not the original type, so derived
 * forms use TryConvert to turn it into their own settings class. Read, parse and write failures
 * are swallowed, leaving Extra or the file as they were.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bravevia.IMotion.Component
{
    /// <summary>
    /// 业务窗体：Extra 中的窗体配置在加载时从 Config\{窗体类名}.json 恢复，关闭时保存
    /// </summary>
    public class BusinessForm : Office2007Form
    {
        /// <summary>
        /// 需要跨次运行保存的窗体配置
        /// </summary>
        public virtual object Extra { get; set; }

        /// <summary>
        /// The file name comes from GetType().Name, so each derived form class gets its own file;
        /// two classes with the same short name in different namespaces share one.
        /// </summary>
        private string ExtraFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", GetType().Name + ".json");

        protected override void OnLoad(EventArgs e)
        {
            try
            {
                if (File.Exists(ExtraFile))
                {
                    // Extra receives a parsed JToken here, whatever type it held before.
                    Extra = JToken.Parse(File.ReadAllText(ExtraFile));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException)
            {
            }
            // Loading happens before base.OnLoad so that Load event handlers run with the restored
            // Extra.
            base.OnLoad(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try
            {
                // A null Extra writes nothing, so an existing file is kept unchanged.
                if (Extra != null)
                {
                    // Creates the Config folder on the first save; it is a no-op when the folder
                    // already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(ExtraFile));
                    File.WriteAllText(ExtraFile, JsonConvert.SerializeObject(Extra, Formatting.Indented));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
            }
            base.OnFormClosed(e);
        }

        /// <summary>
        /// 把保存的配置（或同类型对象）转换为目标类型；失败时为null
        /// </summary>
        protected bool TryConvert<T>(object value, out T result) where T : class
        {
            try
            {
                // A value already of type T is returned as is; anything else, such as the JToken
                // restored in OnLoad, is round-tripped through JSON into T. A null value gives
                // null and false.
                result = value as T ?? (value == null ? null : JToken.FromObject(value).ToObject<T>());
                return result != null;
            }
            catch (JsonException)
            {
                result = null;
                return false;
            }
        }
    }
}
