/*
 * Shapes the JSON string files the catalog reads: a root with a schema version, a module name and
 * an array of entries. Each entry holds one key and its text per locale code, and those codes are
 * matched later by IcanLocale.
 */
namespace Bravevia.IMotion.CAN.Localization
{
    using System.Collections.Generic;

    /// <summary>
    /// Key inventory entry of a string file.
    /// </summary>
    public sealed class IcanStringEntry
    {
        /// <summary>Stable dotted key, e.g. ICAN.Main.Menu.File. Must not encode display language.</summary>
        public string Key { get; set; }

        /// <summary>Optional context.</summary>
        public string Comment { get; set; }

        /// <summary>Per-locale text.</summary>
        public Dictionary<string, string> Values { get; set; }
    }

    /// <summary>Root document for Strings/ican-*.json.</summary>
    internal sealed class IcanStringFileRoot
    {
        public int SchemaVersion { get; set; }

        public string Module { get; set; }

        public IcanStringEntry[] Entries { get; set; }
    }
}
