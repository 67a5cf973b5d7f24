// The parameter database catalog for the stand-in drives (DriveSim, and ServoSim, which links this file):
// the SQL that the build turns into the database, found above the program, and its Parameter_Info rows.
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
        public const string Relative = "003_BraveviaIMotionConfig/data/iMotion(zh-CN).sql";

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
            var create = Regex.Match(sqlText, @"CREATE TABLE Parameter_Info\s*\((.*?)\);", RegexOptions.Singleline);
            if (!create.Success) return list;
            string colText = create.Groups[1].Value;
            int pk = colText.IndexOf("PRIMARY KEY", StringComparison.OrdinalIgnoreCase);
            var cols = (pk >= 0 ? colText.Substring(0, pk) : colText).Split(',')
                .Select(c => c.Trim().Split(' ')[0].Trim('"'))
                .Where(c => c.Length > 0).ToList();
            string axis = null;
            foreach (Match m in Regex.Matches(sqlText, @"INSERT INTO Parameter_Info VALUES\s*\((.*?)\);\s*$", RegexOptions.Multiline))
            {
                var vals = Regex.Matches(m.Groups[1].Value, @"'((?:[^']|'')*)'|(-?\d+(?:\.\d+)?)|NULL")
                    .Cast<Match>().Select(x => x.Groups[1].Success ? x.Groups[1].Value : x.Groups[2].Value).ToList();
                if (vals.Count != cols.Count) continue;
                Func<string, long> num = name =>
                {
                    int i = cols.FindIndex(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
                    return i >= 0 && double.TryParse(vals[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? (long)d : 0;
                };
                string ax = vals[cols.FindIndex(c => c == "Axis_Id")];
                axis = axis ?? ax;
                if (ax != axis) continue;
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
    }
}
