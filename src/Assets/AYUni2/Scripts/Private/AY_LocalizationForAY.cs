/*
 * Serves UI text from a language resource category chosen by a saved language code. The static
 * constructor loads the code, with "en" as default, and registers the category at AYLanguage/
 * followed by the code; ChangeLanguage saves a new code and registers again, replacing the old
 * category.
 */
using UnityEngine;

using RalbeVex.Public;

namespace RalbeVex.Private
{
    public class AY_LocalizationForAY
    {
        #region ============ Resource ============
        private const string LOCAL_CATEGORY = "localization_for_ralbevex_category";
        private const string KEY_CURRENT_LANGUAGE = "ay_cur_lang";
        private const string languagePathFormat = "AYLanguage/{0}";

        private static string currentLanguage;
        #endregion




        #region Unity Core
        static AY_LocalizationForAY()
        {
            Init();
        }

        private static void Init()
        {
            // Load
            currentLanguage = AY_Data.GetString("sys", KEY_CURRENT_LANGUAGE, "en");

            AY_Data.AddOrReplaceResourceCategory(LOCAL_CATEGORY, string.Format(languagePathFormat, currentLanguage));
        }
        #endregion




        #region Api
        public static string GetFormatText(string key, params object[] args)
        {
            // A missing key formats the empty string, so the result is "" and no exception is
            // thrown; for example "Score {0}" with 5 gives "Score 5".
            return string.Format(GetText(key, string.Empty), args);
        }

        public static string GetText(string key, string defaultValue = "")
        {
            return AY_Data.GetString(LOCAL_CATEGORY, key, defaultValue);
        }

        public static void ChangeLanguage(string language)
        {
            // Remember the language and init
            AY_Data.SetString("sys", KEY_CURRENT_LANGUAGE, language);

            Init();
        }
        #endregion
    }
}
