/*
 * Loads a key-to-text table for one language from a JSON file under the program folder and answers
 * lookups from it. Until SetLanguage runs, the table is empty and every key maps to itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Bravevia.IMotion.Lib
{
    /// <summary>
    ///     界面文本：程序目录下 Lang\{语言}.json 中的 键-文本 表，缺少的键原样返回
    /// </summary>
    public static class Lang
    {
        private static Dictionary<string, string> texts = new Dictionary<string, string>();

        public static void SetLanguage(string language)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lang", language + ".json");
            // A missing file or a JSON null both give an empty table, so an unknown language
            // echoes every key back.
            texts = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public static string GetText(string key)
        {
            // A null key returns null instead of throwing.
            return key != null && texts.TryGetValue(key, out string text) ? text : key;
        }
    }
}
