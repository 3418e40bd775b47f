// Stand-in for I2 Localization (the older, MonoBehaviour-based LanguageSource): terms and their text, from the host.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public enum eTermType
    {
        Text,
    }

    public class TermData
    {
        public string Term;
        public eTermType TermType;
        /// <summary>The translation into the one language here; null when not translated.</summary>
        public string Translation;
    }

    /// <summary>A set of terms; a source registers itself in LocalizationManager.Sources while it
    /// exists.</summary>
    public class LanguageSource : MonoBehaviour
    {
        readonly Dictionary<string, TermData> terms = new Dictionary<string, TermData>();

        /// <summary>The term, added untranslated when new.</summary>
        public TermData AddTerm(string term, eTermType termType, bool saveSource = true)
        {
            TermData data;
            if (!terms.TryGetValue(term, out data))
                terms[term] = data = new TermData { Term = term, TermType = termType };
            return data;
        }

        public TermData GetTermData(string term)
        {
            TermData data;
            return term != null && terms.TryGetValue(term, out data) ? data : null;
        }

        void Awake()
        {
            if (!LocalizationManager.sources.Contains(this))
                LocalizationManager.sources.Add(this);
        }

        void OnDestroy()
        {
            LocalizationManager.sources.Remove(this);
        }
    }

    public static class LocalizationManager
    {
        internal static readonly List<LanguageSource> sources = new List<LanguageSource>();

        static LocalizationManager()
        {
            Host.onReset += () => sources.Clear();
        }

        /// <summary>The sources in the order they came; when there is none, a default source
        /// ("I2Languages", kept across scene loads) is made, as I2 loads its global one.</summary>
        public static List<LanguageSource> Sources
        {
            get
            {
                sources.RemoveAll(s => s == null);
                if (sources.Count == 0)
                {
                    var go = new GameObject("I2Languages");
                    Object.DontDestroyOnLoad(go);
                    LanguageSource source = go.AddComponent<LanguageSource>();
                    if (!sources.Contains(source))
                        sources.Add(source);
                }
                return sources;
            }
        }

        /// <summary>The term's text from the first source that has it translated; null for an
        /// unknown or untranslated term.</summary>
        public static string GetTermTranslation(string term)
        {
            foreach (LanguageSource s in sources)
            {
                TermData data = s == null ? null : s.GetTermData(term);
                if (data != null && data.Translation != null)
                    return data.Translation;
            }
            return null;
        }

        /// <summary>Host side: adds the term with its text to the first source.</summary>
        public static void AddTermText(string term, string text)
        {
            Sources[0].AddTerm(term, eTermType.Text).Translation = text;
        }
    }
}
