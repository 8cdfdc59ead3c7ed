/*
 * Tests strings against a query of space-separated terms: each plain or '+'-prefixed term must
 * occur in the text, and no '-'-prefixed term may occur. Assigning SearchString splits the query,
 * escapes regex metacharacters in each term, and builds one regex per required term plus a single
 * alternation regex for all excluded terms. IsSearched then runs a string against these compiled
 * regexes. Case sensitivity is fixed at construction and applied as regex options when the query
 * is compiled.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace VALTERO.Tools.Base {
    public class TextSearchQuery {
        private string searchString = string.Empty;
        private bool isCaseSensitive;
        private List<Regex> computedPositiveRegexes = new List<Regex>();
        private Regex computedNegativeRegex;
        private DetailQueryItem[] queryItems;
        public TextSearchQuery(string query) : this(query, false) { }
        public TextSearchQuery(string query, bool caseSensitive) {
            // Must be set before SearchString, because the setter reads it to choose the regex
            // options.
            this.isCaseSensitive = caseSensitive;
            this.SearchString = query;
        }
        private static string EscapeRegexSpecialCharacters(string input) {
            // Backslash comes first so the backslashes added for later characters are not escaped
            // again.
            string charsToReplace = "\\.$^{[(|)*+?|";
            char character;
            for (int i = 0; i < charsToReplace.Length; i++)
            {
                character = charsToReplace[i];
                input = input.Replace(new string(character, 1), "\\" + new string(character, 1));
            }
            return input;
        }
        public string SearchString {
            get { return this.searchString; }
            set {
                // Compiled state is rebuilt only when the text changes, so assigning the same
                // query again does nothing.
                if (this.searchString != value) {
                    this.searchString = value;
                    // RemoveEmptyEntries means repeated spaces add no terms and every item has at
                    // least one character, which keeps item[0] in range.
                    string[] splitQuery = this.searchString.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    this.queryItems = new DetailQueryItem[splitQuery.Length];
                    this.computedPositiveRegexes.Clear();
                    string negativeRegexString = string.Empty;
                    RegexOptions regularOptions = isCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
                    for (int i = 0; i < splitQuery.Length; i++) {
                        string item = splitQuery[i];
                        string cleanedItem = string.Empty;
                        DetailQueryItem.IncludeModus includeModus = DetailQueryItem.IncludeModus.Include;

                        if(item[0] == '-') {
                            cleanedItem = item.Substring(1);
                            // Excluded terms are joined with '|', so "-a -b" yields the pattern
                            // "a|b" and either term alone rejects a string.
                            if(negativeRegexString.Length > 0) {
                                negativeRegexString += "|";
                            }
                            negativeRegexString += EscapeRegexSpecialCharacters(cleanedItem);
                        } else {
                            cleanedItem = item;
                            if(item[0] == '+') {
                                cleanedItem = item.Substring(1);
                            }
                            this.computedPositiveRegexes.Add(new Regex(EscapeRegexSpecialCharacters(cleanedItem), regularOptions));
                        }
                        // Stored lower-cased unless matching is case sensitive.
                        queryItems[i] = new DetailQueryItem(includeModus, isCaseSensitive ? cleanedItem : cleanedItem.ToLower());
                    }
                    this.computedNegativeRegex = !string.IsNullOrEmpty(negativeRegexString) ? new Regex(negativeRegexString, regularOptions) : null;
                }
            }
        }

        /// <summary>
        /// Example: with query "foo -bar", "foo baz" returns true and "foo bar" returns false. An
        /// empty query has no regexes, so every string returns true.
        /// </summary>
        public bool IsSearched(string haystack) {
            return AllRegexesMatch(computedPositiveRegexes, haystack) && (this.computedNegativeRegex == null || !this.computedNegativeRegex.IsMatch(haystack));
        }
        /// <summary>
        /// Returns true for an empty list and stops at the first regex that does not match.
        /// </summary>
        private static bool AllRegexesMatch(IList<Regex> regexes, string haystack) {
            for (int i = 0; i < regexes.Count; i++)
                if (!regexes[i].IsMatch(haystack))
                    return false;
            return true;
        }
        private struct DetailQueryItem {
            public DetailQueryItem(IncludeModus includeModus, string item) {
                this.includeModus = includeModus;
                this.item = item;
            }
            public enum IncludeModus {
                Include,
                Exclude,
                NoPreferation
            }
            public IncludeModus includeModus;
            public string item;
        }
    }
}
