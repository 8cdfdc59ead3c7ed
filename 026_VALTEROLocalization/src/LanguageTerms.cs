using System;
using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.Localization
{
    /// <summary>
    /// The texts of one language: its code (two letters, e.g. "en", "de", as the application picks
    /// languages by) and a text for each term key.
    /// </summary>
    public class LanguageTerms : ScriptableObject
    {
        [Serializable]
        public class Term
        {
            public string Key;
            public string Text;
        }

        public string LanguageCode = string.Empty;

        public List<Term> Terms = new List<Term>();

        Dictionary<string, string> mTextByKey;

        /// <summary>
        /// The table is built at the first lookup; asset data does not change while the game runs.
        /// A key listed twice keeps its first text.
        /// </summary>
        public bool TryGetText(string key, out string text)
        {
            if (key == null)
            {
                text = null;
                return false;
            }

            if (mTextByKey == null)
            {
                mTextByKey = new Dictionary<string, string>();
                foreach (Term term in Terms)
                {
                    if (term != null && term.Key != null && !mTextByKey.ContainsKey(term.Key))
                        mTextByKey.Add(term.Key, term.Text);
                }
            }

            return mTextByKey.TryGetValue(key, out text);
        }
    }
}
