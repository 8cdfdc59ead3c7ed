using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using VALTERO.Tools.Reflection;

namespace VALTERO.Messaging
{
    /// <summary>
    /// Provides access to enum types marked with MessagesAttribute
    /// </summary>
    public static class MessageEnumTypes
    {
        /// <summary>
        /// Cached backing field for the RegisteredMessageEnumTypes property
        /// </summary>
        static Dictionary<string, Type> cachedEnumTypesByFullName;

        /// <summary>
        /// Resolves all MessagesAttribute-marked enum types
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void SetupEnumTypes() {
            // Runs when Unity loads the runtime. Find and EnumTypes do not work until this has
            // run.
            EnumTypes = Types.GetAllTypes()
                .Where(x => x.IsEnum && IsMessageEnum(x.GetCustomAttributes(typeof(MessagesAttribute), true)))
                .ToArray();

            cachedEnumTypesByFullName = new Dictionary<string, Type>();
            foreach (var type in EnumTypes) {
                // Dictionary.Add throws if two marked enums share a full name.
                cachedEnumTypesByFullName.Add(type.FullName, type);
            }
        }

        /// <summary>
        /// Determines whether the given attribute list contains
        /// a MessagesAttribute
        /// </summary>
        /// <param name="attributes">Attributes to check</param>
        /// <returns>True if the provided attribute list contains a MessagesAttribute, False otherwise</returns>
        static bool IsMessageEnum(object[] attributes) {
            foreach (object attribute in attributes) {
                if (attribute is MessagesAttribute) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds an enum type with a given fully-qualified name.
        /// </summary>
        /// <param name="enumTypeFullName">Full name of the enum to find</param>
        /// <returns>The enum type with the given name</returns>
        internal static Type Find(string enumTypeFullName) {
            // Throws KeyNotFoundException for a name that is not registered, and throws
            // ArgumentNullException for null.
            return cachedEnumTypesByFullName[enumTypeFullName];
        }

        /// <summary>
        /// Gets the list of enum types that are marked as being
        /// messages.
        /// </summary>
        public static Type[] EnumTypes { get; private set; }
    }
}
