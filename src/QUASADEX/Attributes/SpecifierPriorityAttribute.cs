using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// Priority of the class when several specifier classes match the same input.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SpecifierPriorityAttribute : Attribute
    {
        public int Priority { get; }

        public SpecifierPriorityAttribute(int priority)
        {
            Priority = priority;
        }
    }
}
