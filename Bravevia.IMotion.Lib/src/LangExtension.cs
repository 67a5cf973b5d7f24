namespace Bravevia.IMotion.Lib
{
    public static class LangExtension
    {
        /// <summary>
        /// The text for a key in the current language, as Lang.GetText gives it.
        /// </summary>
        public static string LS(this string key) => Lang.GetText(key);
    }
}
