using System.Text.RegularExpressions;

namespace RalbeVex.Public
{
    /// <summary>
    /// The game's language table: AY_Data category named after the language, from resource Language/&lt;lang&gt;.
    /// </summary>
    public static class AY_Localization
    {
        private const string KEY_CURRENT_LANGUAGE = "ay_cur_lang";
        private const string languagePathFormat = "Language/{0}";
        private static readonly Regex placeholder = new Regex(@"\{(\d+)");

        public static string Language
        {
            get { return AY_Data.GetString("sys", KEY_CURRENT_LANGUAGE, "en"); }
        }

        public static void InitLanguage()
        {
            AY_Data.AddOrReplaceResourceCategory(Language, string.Format(languagePathFormat, Language));
        }

        /// <summary>
        /// The text of key, formatted with args when it has placeholders and args fill them all;
        /// else the text as it is (callers format it themselves or pass a default).
        /// A missing key gives the one arg as default, or the key itself.
        /// </summary>
        public static string GetText(string key, params string[] args)
        {
            int argCount = args == null ? 0 : args.Length;
            string text = AY_Data.GetString(Language, key, null);
            if (text == null)
            {
                return argCount == 1 ? args[0] : key;
            }

            int needed = 0;
            foreach (Match match in placeholder.Matches(text))
            {
                needed = System.Math.Max(needed, int.Parse(match.Groups[1].Value) + 1);
            }
            if (needed > 0 && argCount >= needed)
            {
                return string.Format(text, args);
            }
            return text;
        }
    }
}
