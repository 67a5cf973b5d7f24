/*
 * Describes a parameter category whose Categories text is a comma-separated list of integer group
 * numbers. Groups parses that list lazily, and IsValid requires a name and at least one group.
 * Equality compares the exact runtime type, Index, Name and the raw Categories text, and
 * GetHashCode and the operators follow the same rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bravevia.IMotion.Servo
{
    public class ParamCategory
    {
        public int Index;
        public string Name;
        public string Categories;
        public bool Enable;
        public SuitFor Used;
        public ParamCategory[] SubCategories;

        /// <summary>
        /// Parsed again on every enumeration: "3,,5" yields 3 then 5. Every non-blank entry must
        /// parse as an integer.
        /// </summary>
        public IEnumerable<int> Groups
        {
            get
            {
                var groupNames = (Categories ?? string.Empty).Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var gn in groupNames)
                {
                    // RemoveEmptyEntries keeps whitespace-only entries such as " ", so they are
                    // skipped here. int.Parse tolerates padding, so " 4" yields 4.
                    if (string.IsNullOrWhiteSpace(gn)) continue;
                    yield return int.Parse(gn);
                }
            }
        }
        
        public bool IsValid
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Name)) return false;
                return Groups != null && Groups.Any();
            }
        }

        public override bool Equals(object obj) => Equals(obj as ParamCategory);
        /// <summary>
        /// 判断是不是同一个同一个（同一个实例，或者同一个组）
        /// </summary>
        public bool Equals(ParamCategory p)
        {
            if (p is null) return false;
            if (ReferenceEquals(this, p)) return true;
            // An instance of a derived type never equals a base instance, even with identical
            // fields.
            if (GetType() != p.GetType()) return false;
            // Categories is compared as raw text, so "1,2" and "2,1" are different even though
            // they list the same groups.
            return Categories == p.Categories && Index == p.Index && Name == p.Name;
        }

        /// <summary>
        /// Built from the same three fields Equals compares, so equal instances share a hash code.
        /// </summary>
        public override int GetHashCode() => (Categories + Name + Index.ToString()).GetHashCode();
        
        public static bool operator == (ParamCategory lhs, ParamCategory rhs)
        {
            // Handles null here, because calling Equals on a null left side would throw.
            if (lhs is null) {
                if (rhs is null) {
                    return true;
                }
                return false;
            }
            return lhs.Equals(rhs);
        }

        public static bool operator != (ParamCategory lhs, ParamCategory rhs) => !(lhs == rhs);
    }
}
