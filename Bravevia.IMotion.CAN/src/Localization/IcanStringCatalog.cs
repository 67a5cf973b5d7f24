/*
 * Builds an in-memory table of localized text from every matching JSON file in the Strings folder
 * beside the executable. Lookups then walk the locale fallback chain. Files merge in file-name
 * order into one dictionary per locale, so a key repeated in a later file overwrites the earlier
 * text. Unreadable, empty or malformed files are skipped silently, and a missing folder gives an
 * empty catalog whose lookups all fail.
 */
namespace Bravevia.IMotion.CAN.Localization
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Newtonsoft.Json;

    /// <summary>
    /// Loads <c>Strings/ican-*.json</c> and resolves keys to the active locale with fallback.
    /// </summary>
    internal sealed class IcanStringCatalog
    {
        /// <summary>
        /// The outer key is the canonical locale name and the inner key is the trimmed entry key;
        /// both compare case-insensitively.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _byLocale = new(StringComparer.OrdinalIgnoreCase);

        public IReadOnlyList<string> LoadedFileNames { get; private set; } = new string[0];

        /// <summary>
        /// Counts only keys that have zh-CN text, so keys present only in other locales are not
        /// counted.
        /// </summary>
        public int KeyCount
        {
            get
            {
                if (_byLocale.TryGetValue(IcanLocale.DefaultLocale, out var zh))
                    return zh.Count;

                return 0;
            }
        }

        public static IcanStringCatalog LoadFromDefaultFolder()
        {
            string baseDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Strings");
            var catalog = new IcanStringCatalog();
            if (!Directory.Exists(baseDir))
                return catalog;

            // Sorting by name makes the merge order, and so which duplicate wins, independent of
            // the order the file system lists files; e.g. ican-b.json overrides ican-a.json.
            string[] jsonFiles = Directory.GetFiles(baseDir, "ican-*.json", SearchOption.TopDirectoryOnly)
                .OrderBy(Path.GetFileName, StringComparer.OrdinalIgnoreCase)
                .ToArray();

            var loadedNames = new List<string>(jsonFiles.Length);
            foreach (string path in jsonFiles)
            {
                if (catalog.MergeFile(path))
                    loadedNames.Add(Path.GetFileName(path));
            }

            catalog.LoadedFileNames = loadedNames;
            return catalog;
        }

        private bool MergeFile(string path)
        {
            string json;
            try
            {
                json = File.ReadAllText(path);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(json))
                return false;

            IcanStringFileRoot? root;
            try
            {
                root = JsonConvert.DeserializeObject<IcanStringFileRoot>(json);
            }
            catch
            {
                return false;
            }

            if (root?.Entries is null)
                return false;

            foreach (IcanStringEntry entry in root.Entries)
            {
                if (entry is null || string.IsNullOrWhiteSpace(entry.Key) || entry.Values is null)
                    continue;

                string key = IcanLocale.NormalizeKey(entry.Key);
                foreach (KeyValuePair<string, string> kv in entry.Values)
                {
                    if (string.IsNullOrWhiteSpace(kv.Key))
                        continue;

                    // Locale codes outside the supported three are dropped. A null value is stored
                    // as empty text, which TryGetExact then treats as missing.
                    if (!IcanLocale.IsSupported(kv.Key))
                        continue;

                    string locale = IcanLocale.Normalize(kv.Key);
                    string value = kv.Value ?? string.Empty;
                    if (!_byLocale.TryGetValue(locale, out Dictionary<string, string>? map))
                    {
                        map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        _byLocale[locale] = map;
                    }

                    // Assigning through the indexer rather than calling Add lets later files and
                    // duplicate entries replace earlier text without throwing.
                    map[key] = value;
                }
            }

            return true;
        }

        /// <summary>
        /// Resolve a key for the current locale, then each configured fallback in order.
        /// </summary>
        public bool TryGet(string? locale, string? key, out string? text)
        {
            text = null;
            key = IcanLocale.NormalizeKey(key);
            if (key.Length == 0)
                return false;

            // The first locale with non-empty text wins. With locale en-US and a key present only
            // in zh-CN, en-US misses and the zh-CN text is returned.
            foreach (string candidate in IcanLocale.EnumerateFallbackLocales(locale))
            {
                if (TryGetExact(candidate, key, out text))
                    return true;
            }

            return false;
        }

        private bool TryGetExact(string locale, string key, out string? text)
        {
            text = null;
            // Passing the input as its own fallback keeps an unsupported name as given, which then
            // finds no map.
            locale = IcanLocale.Normalize(locale, locale);
            if (!_byLocale.TryGetValue(locale, out Dictionary<string, string>? map))
                return false;

            if (!map.TryGetValue(key, out text) || string.IsNullOrEmpty(text))
                return false;

            return true;
        }
    }
}
