/*
 * Deserializes JSON under two limits. Text longer than maxLength characters throws
 * InvalidDataException before parsing, and nesting is capped through Json.NET's MaxDepth setting.
 * A null json skips the length check.
 */
using System.IO;
using Newtonsoft.Json;

namespace Bravevia.IMotion.Lib
{
    /// <summary>JSON 辅助。</summary>
    internal static class JsonHelper
    {
        /// <summary>反序列化；文本长度超过 <paramref name="maxLength"/> 或嵌套超过 <paramref name="maxDepth"/> 时抛出异常。</summary>
        public static T DeserializeObject<T>(string json, int maxLength, int maxDepth)
        {
            if (json != null && json.Length > maxLength)
            {
                throw new InvalidDataException("JSON text exceeds " + maxLength + " characters.");
            }
            return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { MaxDepth = maxDepth });
        }
    }
}
