// Stand-in for I2 Localization (namespace I2.Loc): the static manager holding the language sources and the current language.
using System.Collections.Generic;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static List<LanguageSource> Sources = new List<LanguageSource>();

        static string currentLanguage;

        /// <summary>
        /// Until a language is set, the first language of the sources ("" when there is none).
        /// Setting it re-localizes every live Localize.
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                if (currentLanguage != null)
                {
                    return currentLanguage;
                }
                List<string> languages = GetAllLanguages();
                return languages.Count > 0 ? languages[0] : "";
            }
            set
            {
                currentLanguage = value;
                Localize.LocalizeAll();
            }
        }

        public static List<string> GetAllLanguages()
        {
            List<string> languages = new List<string>();
            foreach (LanguageSource source in Sources)
            {
                foreach (string language in source.Languages)
                {
                    if (!languages.Contains(language))
                    {
                        languages.Add(language);
                    }
                }
            }
            return languages;
        }

        /// <summary>
        /// Initialize has nothing to do here: the sources are ready as soon as they are added.
        /// </summary>
        public static bool HasLanguage(string language, bool AllowDiscartingRegion = true, bool Initialize = true)
        {
            foreach (string known in GetAllLanguages())
            {
                if (LanguageMatches(known, language, AllowDiscartingRegion))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The term in the current language from the first source holding the term; null when no
        /// source has it or it has no text in that language. No right-to-left language is offered,
        /// so FixForRTL and maxLineLengthForRTL change nothing.
        /// </summary>
        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0)
        {
            if (string.IsNullOrEmpty(Term))
            {
                return null;
            }
            foreach (LanguageSource source in Sources)
            {
                if (source.ContainsTerm(Term))
                {
                    return source.GetTranslation(Term, CurrentLanguage);
                }
            }
            return null;
        }

        /// <summary>
        /// Exact match, or with allowDiscardingRegion a match of the names' parts before a region
        /// suffix starting with '(' or '-' ("English (Canada)" matches "English").
        /// </summary>
        internal static bool LanguageMatches(string a, string b, bool allowDiscardingRegion)
        {
            if (a == null || b == null)
            {
                return false;
            }
            if (a == b)
            {
                return true;
            }
            return allowDiscardingRegion && WithoutRegion(a) == WithoutRegion(b);
        }

        static string WithoutRegion(string language)
        {
            int cut = language.IndexOfAny(new[] { '(', '-' });
            return (cut < 0 ? language : language.Substring(0, cut)).Trim();
        }
    }
}
