// Stand-in for Rewired's attributes that mark action and player ids (the Rewired input library cannot
// be had here): ActionIdProperty marks an int field as an action id from a constants class (for
// Rewired's inspector), and the Rewired.Dev field-info attributes describe the generated constants.
// They only mark.
using System;

namespace Rewired {
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdPropertyAttribute : Attribute {
        public ActionIdPropertyAttribute(Type type) {
            this.type = type;
        }

        public Type type { get; private set; }
    }
}

namespace Rewired.Dev {
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdFieldInfoAttribute : Attribute {
        public string categoryName;
        public string friendlyName;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PlayerIdFieldInfoAttribute : Attribute {
        public string friendlyName;
    }
}
