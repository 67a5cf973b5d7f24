/*
 * Holds the process-wide active locale and the loaded string catalog, and serves all text lookups
 * from them. Public entry points first run a one-time initialization that reads the saved language
 * from the current user's registry and loads the catalog. It also applies the locale to the
 * calling thread's cultures and points the parameter database at the matching locale. SetLocale
 * later swaps the locale, optionally saves it, reapplies the cultures and raises LocaleChanged,
 * which IcanParameterDatabase uses to switch databases.
 */
namespace Bravevia.IMotion.CAN.Localization
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Central string lookup for ICAN.CAN: key catalog, active locale, and UI culture binding.
    /// </summary>
    public static class IcanLocalization
    {
        /// <summary>
        /// Name of the string value, under the current-user registry key, that stores the chosen
        /// locale.
        /// </summary>
        private const string AppSettingsKey = "ICAN_LANGUAGE";
        private const string RegistryKeyPath = @"Software\Bravevia\ICAN";

        private static readonly object Sync = new();
        private static string _currentLocale = IcanLocale.DefaultLocale;
        private static IcanStringCatalog? _catalog;
        private static bool _initialized;

        /// <summary>Raised on the thread that called <see cref="SetLocale"/> after the active locale changes.</summary>
        public static event Action<string>? LocaleChanged;

        public static bool IsInitialized => _initialized;

        public static string CurrentLocale
        {
            get
            {
                EnsureInitialized();
                return _currentLocale;
            }
        }

        public static int LoadedKeyCount
        {
            get
            {
                EnsureInitialized();
                return _catalog?.KeyCount ?? 0;
            }
        }

        /// <summary>
        /// The check inside the lock makes a second caller return without reloading. _initialized
        /// is set before the culture and database steps, so the EnsureInitialized calls those steps
        /// reach return at once. Touching IcanParameterDatabase here also runs its static
        /// constructor, which subscribes it to LocaleChanged before any SetLocale call.
        /// </summary>
        public static void Initialize()
        {
            lock (Sync)
            {
                if (_initialized)
                    return;

                string? persisted = LoadPersistedLocale();
                _currentLocale = IcanLocale.Normalize(persisted, IcanLocale.DefaultLocale);
                _catalog = IcanStringCatalog.LoadFromDefaultFolder();
                _initialized = true;
                ApplyCurrentCultureToThreadCore();
                IcanParameterDatabase.ApplyToSqliteProvider();
            }
        }

        /// <summary>
        /// Reads _initialized outside the lock as a fast path; Initialize repeats the check under
        /// the lock.
        /// </summary>
        private static void EnsureInitialized()
        {
            if (!_initialized)
                Initialize();
        }

        /// <summary>
        /// Change active locale (shell language menu). When persist is false,
        /// does not write the registry language preference.
        /// </summary>
        public static void SetLocale(string? locale, bool persist = true)
        {
            EnsureInitialized();
            string normalized = IcanLocale.Normalize(locale, IcanLocale.DefaultLocale);
            if (string.Equals(_currentLocale, normalized, StringComparison.OrdinalIgnoreCase))
                return;

            _currentLocale = normalized;
            if (persist)
                PersistLocale(normalized);

            ApplyCurrentCultureToThreadCore();
            // Subscribers run synchronously here, and IcanParameterDatabase reselects the
            // parameter database in response.
            LocaleChanged?.Invoke(normalized);
        }

        public static void ApplyCurrentCultureToThread()
        {
            EnsureInitialized();
            ApplyCurrentCultureToThreadCore();
        }

        /// <summary>
        /// Only the calling thread's cultures change; other threads keep theirs until they call
        /// ApplyCurrentCultureToThread. If any step throws, including the language call, both
        /// cultures are set to the invariant culture.
        /// </summary>
        private static void ApplyCurrentCultureToThreadCore()
        {
            try
            {
                var culture = CultureInfo.GetCultureInfo(_currentLocale);
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = GetWinFormsResourceCulture();
                Bravevia.IMotion.Lib.Lang.SetLanguage(_currentLocale);
            }
            catch
            {
                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            }
        }

        /// <summary>Culture used for WinForms designer resources; falls back to zh-CN.</summary>
        public static CultureInfo GetWinFormsResourceCulture()
        {
            EnsureInitialized();
            try
            {
                return CultureInfo.GetCultureInfo(_currentLocale);
            }
            catch
            {
                return CultureInfo.GetCultureInfo(IcanLocale.ZhCn);
            }
        }

        /// <summary>
        /// When no locale in the chain has text, returns the trimmed key itself, so a missing entry
        /// shows as e.g. "ICAN.Common.OK" rather than blank.
        /// </summary>
        public static string Get(string? key)
        {
            EnsureInitialized();
            if (string.IsNullOrWhiteSpace(key))
                return string.Empty;

            if (_catalog!.TryGet(_currentLocale, key, out string? text))
                return text!;

            return IcanLocale.NormalizeKey(key);
        }

        /// <summary>
        /// Formatting uses the invariant culture whatever locale is active. A template whose
        /// placeholders don't match args, such as "{1}" with one argument, is returned unformatted
        /// instead of throwing.
        /// </summary>
        public static string Format(string? key, params object[] args)
        {
            string template = Get(key);
            if (args is null || args.Length == 0)
                return template;

            try
            {
                return string.Format(CultureInfo.InvariantCulture, template, args);
            }
            catch (FormatException)
            {
                return template;
            }
        }

        /// <summary>Returns whether the entry exists for the resolved locale chain.</summary>
        public static bool TryGet(string? key, out string text)
        {
            EnsureInitialized();
            return _catalog!.TryGet(_currentLocale, key, out text);
        }

        /// <summary>True when <paramref name="line"/> starts with the fixed text segment before any <c>{0}</c> in <paramref name="formatKey"/>.</summary>
        public static bool LineStartsWithLocalizedFormatPrefix(string? line, string formatKey)
        {
            return LineStartsWithLocalizedTemplatePrefix(line, formatKey, stripFormatPlaceholder: true);
        }

        /// <summary>True when <paramref name="line"/> starts with the localized text of <paramref name="textKey"/> (no format placeholders).</summary>
        public static bool LineStartsWithLocalizedTextPrefix(string? line, string textKey)
        {
            return LineStartsWithLocalizedTemplatePrefix(line, textKey, stripFormatPlaceholder: false);
        }

        /// <summary>
        /// Tries every supported locale, not just the active one, so a line logged in Japanese
        /// still matches after switching to English. Each catalog lookup walks the fallback chain,
        /// so a key with no text in one language is compared against another language's text.
        /// </summary>
        private static bool LineStartsWithLocalizedTemplatePrefix(string? line, string? key, bool stripFormatPlaceholder)
        {
            if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(key))
                return false;

            EnsureInitialized();
            foreach (string locale in IcanLocale.SupportedLocales)
            {
                if (!_catalog!.TryGet(locale, key, out string? template) || string.IsNullOrEmpty(template))
                    continue;

                string prefix = stripFormatPlaceholder
                    ? GetFormatLiteralPrefix(template)
                    : StripTrailingColon(template);
                if (string.IsNullOrEmpty(prefix))
                    continue;

                if (line.StartsWith(prefix, StringComparison.Ordinal))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// For "Speed: {0} rpm" the prefix is "Speed: ". A template with no brace has its trailing
        /// colons and whitespace trimmed instead.
        /// </summary>
        private static string GetFormatLiteralPrefix(string template)
        {
            int index = template.IndexOf('{');
            if (index < 0)
                return StripTrailingColon(template);

            return template.Substring(0, index);
        }

        /// <summary>
        /// Trims ASCII and full-width colons and then whitespace, so "Speed:" and "速度：" become
        /// "Speed" and "速度".
        /// </summary>
        private static string StripTrailingColon(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            return text.TrimEnd(':', '：').TrimEnd();
        }

        /// <summary>Resolved parameter database name for SqliteDataProvider (e.g. <c>iMotion(en-US)</c>).</summary>
        public static string ParameterDatabaseLocaleFolder =>
            IcanLocale.GetParameterDatabaseFileName(_currentLocale);

        /// <summary>
        /// Any registry error or a blank value yields null, which Initialize turns into zh-CN
        /// through Normalize.
        /// </summary>
        private static string? LoadPersistedLocale()
        {
            try
            {
                using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryKeyPath, writable: false);
                string? value = key?.GetValue(AppSettingsKey) as string;
                if (!string.IsNullOrWhiteSpace(value))
                    return value.Trim();
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Creates the key if it is absent. Failures are swallowed, so the choice then lasts only
        /// for the running process.
        /// </summary>
        private static void PersistLocale(string normalized)
        {
            try
            {
                using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryKeyPath);
                key?.SetValue(AppSettingsKey, normalized, Microsoft.Win32.RegistryValueKind.String);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Convenience lookup for ICAN.CAN UI code: <c>Ican.T("ICAN.Common.OK")</c>.
    /// </summary>
    public static class Ican
    {
        public static string T(string key) => IcanLocalization.Get(key);

        public static string F(string key, params object[] args) => IcanLocalization.Format(key, args);

        public static bool LineStartsWithLocalizedFormatPrefix(string? line, string formatKey) =>
            IcanLocalization.LineStartsWithLocalizedFormatPrefix(line, formatKey);

        public static bool LineStartsWithLocalizedTextPrefix(string? line, string textKey) =>
            IcanLocalization.LineStartsWithLocalizedTextPrefix(line, textKey);
    }

    /// <summary>
    /// Chooses the locale-specific parameter database name for SqliteDataProvider and reapplies it
    /// whenever the locale changes.
    /// </summary>
    internal static class IcanParameterDatabase
    {
        static IcanParameterDatabase()
        {
            IcanLocalization.LocaleChanged += OnLocaleChanged;
        }

        /// <summary>
        /// Falls back to the zh-CN name when no file with the locale's name exists in the
        /// application folder. With en-US active and no "iMotion(en-US)" file, "iMotion(zh-CN)" is
        /// returned.
        /// </summary>
        internal static string ResolveParameterDatabaseFolder()
        {
            string folder = IcanLocalization.ParameterDatabaseLocaleFolder;
            string probe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            if (File.Exists(probe))
                return folder;

            return IcanLocale.GetParameterDatabaseFileName(IcanLocale.ZhCn);
        }

        /// <summary>
        /// The override is set before ResetInstance is called, so the reset sees the new name.
        /// </summary>
        public static void ApplyToSqliteProvider()
        {
            Bravevia.IMotion.Config.SqliteDataProvider.ParameterDatabaseFolderOverride = ResolveParameterDatabaseFolder();
            Bravevia.IMotion.Config.SqliteDataProvider.ResetInstance();
        }

        private static void OnLocaleChanged(string locale)
        {
            ApplyToSqliteProvider();
        }
    }
}
