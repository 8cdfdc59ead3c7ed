using System;
using UnityEngine;

namespace VALTERO.Messaging
{
    /// <summary>
    /// Defines a message type obtained from a MessagesAttribute enumeration.
    /// 
    /// Can be serialized by Unity as part of larger types, giving user a
    /// simple dropdown to pick their message types from.
    /// </summary>
    [Serializable]
    public struct MessageType
    {
        /// <summary>
        /// Full name of the MessagesAttribute-decorated enum that contains
        /// this message.
        /// </summary>
        public string EnumTypeName;

        /// <summary>
        /// Name of the message.
        /// </summary>
        public string MessageName;

        /// <summary>
        /// Underlying enumeration value that represents the message at
        /// runtime.
        /// </summary>
        public object MessageObject
        {
            get
            {
                try
                {
                    // Throws when the name is not in the cache. The catch turns that into a null
                    // result.
                    var enumType = MessageEnumTypes.Find(EnumTypeName);
                    // The value the name stands for; a name the enum does not have throws, which
                    // the catch also turns into null.
                    return Enum.Parse(enumType, MessageName);
                }
                catch
                {
                    // A null result means the enum type name or the message name could not be
                    // resolved.
                    return null; // indicates it's invalid
                }
            }
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}", EnumTypeName, MessageName);
        }
    }
}
