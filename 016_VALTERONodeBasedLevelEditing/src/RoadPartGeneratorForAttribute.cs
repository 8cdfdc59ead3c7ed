using System;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// Marks a component as the generator RoadCreator adds for parts of the type named.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class RoadPartGeneratorForAttribute : Attribute
    {
        public Type RoadPartType { get; set; }
    }
}
