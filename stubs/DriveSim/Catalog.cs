// The parameter database catalog for the stand-in drives (DriveSim, and ServoSim, which links this file):
// the SQL that the build turns into the database, found above the program, and its Parameter_Info and ObjectDictionary_Info_EC rows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DriveSim
{
    sealed class Param
    {
        public byte Idx, Sub;
        public long Val, Eep, Def, Min, Max;
        public uint Attr;
        public bool Signed => Min < 0;
        public bool ReadOnly => (Attr & (1u << 8)) != 0;
    }

    static class Catalog
    {
        public const string Relative = "Bravevia.IMotion.Config/data/iMotion(zh-CN).sql";

        /// <summary><paramref name="given"/>, else the catalog in the nearest folder above the program that holds it; null when none.</summary>
        public static string Find(string given)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); given == null && dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, Relative))) given = Path.Combine(dir.FullName, Relative);
            return given;
        }

        /// <summary>The parameter table: the Parameter_Info rows of the first axis.</summary>
        public static List<Param> Load(string sqlText)
        {
            var list = new List<Param>();
            long? axis = null;
            foreach (var num in Rows(sqlText, "Parameter_Info"))
            {
                axis = axis ?? num("Axis_Id");
                if (num("Axis_Id") != axis) continue;
                uint attr = 0;
                for (int bit = 0; bit <= 16; bit++) attr |= (uint)(num("Bit" + bit) & 1) << bit;
                attr |= (uint)(num("Bit12_Bit15") & 0xF) << 12;
                long def = num("Default");
                list.Add(new Param
                {
                    Idx = (byte)num("PrIndex"), Sub = (byte)num("PrSubIndex"),
                    Min = num("MinValue"), Max = num("MaxValue"), Def = def, Val = def, Eep = def, Attr = attr,
                });
            }
            return list;
        }

        /// <summary>The object dictionary: the ObjectDictionary_Info_EC rows as index, subindex, default, limits and size.</summary>
        public static List<(short Index, byte Sub, int Def, int Min, int Max, int Size)> LoadObjects(string sqlText) =>
            Rows(sqlText, "ObjectDictionary_Info_EC").Select(num => ((short)num("ECIndex"), (byte)num("ECSubIndex"), (int)num("Default"), (int)num("MinValue"), (int)num("MaxValue"), (int)num("Size"))).ToList();

        /// <summary>A table's INSERT rows, each as a lookup of a column's number (decimal or 0x hex; 0 for text and missing columns).</summary>
        static List<Func<string, long>> Rows(string sqlText, string table)
        {
            var rows = new List<Func<string, long>>();
            var create = Regex.Match(sqlText, @"CREATE TABLE " + table + @"\s*\((.*?)\);", RegexOptions.Singleline);
            if (!create.Success) return rows;
            string colText = create.Groups[1].Value;
            int pk = colText.IndexOf("PRIMARY KEY", StringComparison.OrdinalIgnoreCase);
            var cols = (pk >= 0 ? colText.Substring(0, pk) : colText).Split(',')
                .Select(c => c.Trim().Split(' ')[0].Trim('"'))
                .Where(c => c.Length > 0).ToList();
            foreach (Match m in Regex.Matches(sqlText, @"INSERT INTO " + table + @" VALUES\s*\((.*?)\);\s*$", RegexOptions.Multiline))
            {
                var vals = Regex.Matches(m.Groups[1].Value, @"'((?:[^']|'')*)'|0x([0-9A-Fa-f]+)|(-?\d+(?:\.\d+)?)|NULL")
                    .Cast<Match>().Select(x => x.Groups[2].Success ? Convert.ToInt64(x.Groups[2].Value, 16).ToString() : x.Groups[1].Success ? x.Groups[1].Value : x.Groups[3].Value).ToList();
                if (vals.Count != cols.Count) continue;
                rows.Add(name =>
                {
                    int i = cols.FindIndex(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
                    return i >= 0 && double.TryParse(vals[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? (long)d : 0;
                });
            }
            return rows;
        }
    }
}
