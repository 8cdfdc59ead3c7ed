using System;

namespace VALTERO.Messaging
{
    /// <summary>
    /// Attribute for enumeration types that define message IDs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class MessagesAttribute : Attribute
    {
    }
}
