// Stand-in for I2 Localization (namespace I2.Loc): LanguageSource, a table of languages and the terms' translations.
using System.Collections.Generic;

namespace I2.Loc
{
    public class LanguageSource
    {
        readonly List<string> languages = new List<string>();
        readonly Dictionary<string, string[]> terms = new Dictionary<string, string[]>();

        public IReadOnlyList<string> Languages
        {
            get { return languages; }
        }

        /// <summary>
        /// Host-side: adds a language (a name already there is ignored).
        /// </summary>
        public void AddLanguage(string name)
        {
            if (!languages.Contains(name))
            {
                languages.Add(name);
            }
        }

        /// <summary>
        /// Host-side: adds or replaces a term, one translation per language in the order they were
        /// added.
        /// </summary>
        public void AddTerm(string term, params string[] translations)
        {
            terms[term] = translations;
        }

        public bool ContainsTerm(string term)
        {
            return term != null && terms.ContainsKey(term);
        }

        /// <summary>
        /// The term's text in that language (region suffixes are discarded when no name matches
        /// exactly); null when the term, the language or the text is missing, or the text is empty.
        /// </summary>
        public string GetTranslation(string term, string language)
        {
            string[] translations;
            if (term == null || !terms.TryGetValue(term, out translations))
            {
                return null;
            }
            int index = languages.IndexOf(language);
            if (index < 0)
            {
                index = languages.FindIndex(l => LocalizationManager.LanguageMatches(l, language, true));
            }
            if (index < 0 || index >= translations.Length || string.IsNullOrEmpty(translations[index]))
            {
                return null;
            }
            return translations[index];
        }

        /// <summary>
        /// The real library downloads the terms from a web spreadsheet, which can't be reached
        /// here: this stand-in keeps the local terms and does nothing else.
        /// </summary>
        public void Import_Google(bool ForceUpdate = false)
        {
        }
    }
}
