// Stands in for the maker's in-house localization library (MIVEFEN.Localization): texts come from
// the strings table Resources/Localization/<language id> (key<TAB>text lines, "\n" for a line
// break); only English ships, so every language falls back to it. A missing key gives the key.
using System.Collections.Generic;
using UnityEngine;

namespace MIVEFEN.Localization
{
    public static class LocalizationManager
    {
        private const string ForceEnglishKey = "ForceEnglish";
        private static string loadedLangId;
        private static Dictionary<string, string> texts;

        public static string SystemLangId
        {
            get
            {
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.English: return "en";
                    case SystemLanguage.Korean: return "ko";
                    case SystemLanguage.Japanese: return "jp";
                    default: return Application.systemLanguage.ToString().ToLowerInvariant();
                }
            }
        }

        /// <summary>Kept in PlayerPrefs, so the choice lasts across runs.</summary>
        public static bool ForceEnglish
        {
            get { return PlayerPrefs.GetInt(ForceEnglishKey, 0) == 1; }
            set { PlayerPrefs.SetInt(ForceEnglishKey, value ? 1 : 0); }
        }

        public static string CurrentLangId
        {
            get { return ForceEnglish ? "en" : SystemLangId; }
        }

        public static bool Has(string key)
        {
            return Texts.ContainsKey(key);
        }

        /// <summary>Fills {0}, {1}, ... with the arguments.</summary>
        public static string GetText(string key, params string[] args)
        {
            string text;
            if (!Texts.TryGetValue(key, out text))
            {
                return key;
            }
            for (int i = 0; i < args.Length; i++)
            {
                text = text.Replace("{" + i + "}", args[i]);
            }
            return text;
        }

        private static Dictionary<string, string> Texts
        {
            get
            {
                string langId = CurrentLangId;
                if (langId != loadedLangId)
                {
                    TextAsset table = Resources.Load<TextAsset>("Localization/" + langId) ?? Resources.Load<TextAsset>("Localization/en");
                    texts = new Dictionary<string, string>();
                    foreach (string line in table != null ? table.text.Split('\n') : new string[0])
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0)
                        {
                            texts[line.Substring(0, tab)] = line.Substring(tab + 1).TrimEnd('\r').Replace("\\n", "\n");
                        }
                    }
                    loadedLangId = langId;
                }
                return texts;
            }
        }
    }
}
