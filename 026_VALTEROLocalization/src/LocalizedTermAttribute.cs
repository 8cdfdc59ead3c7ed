using System;
using UnityEngine;

namespace VALTERO.Localization
{
    /// <summary>
    /// Marks a string field that holds a term key, so the inspector can offer the keys. Given a
    /// terms class and the name of one of its members, that member is the field's default term
    /// (e.g. typeof(Terms.UI.Title), nameof(Terms.UI.Title.Options)).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class LocalizedTermAttribute : PropertyAttribute
    {
        public Type TermsType { get; private set; }
        public string TermName { get; private set; }

        public LocalizedTermAttribute()
        {
        }

        public LocalizedTermAttribute(Type termsType, string termName)
        {
            TermsType = termsType;
            TermName = termName;
        }
    }
}
