/*
 * Defines the three supported UI locales and the rules for matching them. Lookups trim input and
 * compare case-insensitively, but they always return the canonical spelling from SupportedLocales.
 * Normalize is the core mapping, and the other helpers build on it, including the fallback order
 * used by string and resource lookups and the parameter database name. The order of
 * SupportedLocales is also the fallback order, so reordering it changes which text appears when a
 * key is missing.
 */
namespace Bravevia.IMotion.CAN.Localization
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Forms;

    /// <summary>
    /// Supported iMotion UI cultures (zh-CN / en-US / ja-JP).
    /// </summary>
    public static class IcanLocale
    {
        public const string ZhCn = "zh-CN";
        public const string EnUs = "en-US";
        public const string JaJp = "ja-JP";

        public const string DefaultLocale = ZhCn;

        public static readonly IReadOnlyList<string> SupportedLocales = new[]
        {
            ZhCn,
            EnUs,
            JaJp
        };

        public static bool IsSupported(string? locale)
        {
            if (string.IsNullOrWhiteSpace(locale))
                return false;

            var trimmed = locale.Trim();
            for (int i = 0; i < SupportedLocales.Count; i++)
            {
                if (string.Equals(trimmed, SupportedLocales[i], StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the canonical list entry rather than the input, so " en-us " becomes "en-US".
        /// Anything unsupported, such as "en-GB", yields fallback, which a caller may set to the
        /// raw value itself.
        /// </summary>
        public static string Normalize(string? raw, string fallback = DefaultLocale)
        {
            if (string.IsNullOrWhiteSpace(raw))
                return fallback;

            var trimmed = raw.Trim();
            for (int i = 0; i < SupportedLocales.Count; i++)
            {
                if (string.Equals(trimmed, SupportedLocales[i], StringComparison.OrdinalIgnoreCase))
                    return SupportedLocales[i];
            }

            return fallback;
        }

        /// <summary>Parameter database name for a locale.</summary>
        public static string GetParameterDatabaseFileName(string locale)
        {
            return "iMotion(" + Normalize(locale) + ")";
        }

        /// <summary>
        /// Ordered fallback chain for key lookup: requested locale (if supported), then the remaining supported locales in order.
        /// </summary>
        public static IEnumerable<string> EnumerateFallbackLocales(string? preferredLocale)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (IsSupported(preferredLocale))
            {
                string primary = Normalize(preferredLocale);
                seen.Add(primary);
                yield return primary;
            }

            foreach (string fallback in SupportedLocales)
            {
                if (!seen.Contains(fallback))
                {
                    seen.Add(fallback);
                    yield return fallback;
                }
            }
        }

        /// <summary>Map installed OS UI culture when user has not chosen a language yet.</summary>
        public static string FromInstalledUiCulture()
        {
            // An unsupported OS culture such as fr-FR maps to DefaultLocale through Normalize, and
            // so does an exception while reading the culture.
            try
            {
                string name = CultureInfo.InstalledUICulture.Name;
                return Normalize(name);
            }
            catch
            {
                return DefaultLocale;
            }
        }

        internal static string NormalizeKey(string? key)
        {
            return key is null ? string.Empty : key.Trim();
        }
    }
}
