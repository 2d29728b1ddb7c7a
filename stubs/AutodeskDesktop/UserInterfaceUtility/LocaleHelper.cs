// Stand-in for UserInterfaceUtility.Framework.Locale.LocaleHelper: Revit's language type name to a web locale.
namespace UserInterfaceUtility.Framework.Locale
{
    public static class LocaleHelper
    {
        private static readonly Dictionary<string, string> s_locales = new Dictionary<string, string>
        {
            ["English_USA"] = "en-US",
        };

        /// <summary>"English_USA" gives "en-US"; a name it does not know falls back to "en-US".</summary>
        public static string convertLanguage(string languageTypeName) =>
            languageTypeName != null && s_locales.TryGetValue(languageTypeName, out var locale) ? locale : "en-US";
    }
}
