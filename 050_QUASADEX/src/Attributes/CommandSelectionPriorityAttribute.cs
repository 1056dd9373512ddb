using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// Priority of the class when several command classes match the same input.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandSelectionPriorityAttribute : Attribute
    {
        public int Priority { get; }

        public CommandSelectionPriorityAttribute(int priority)
        {
            Priority = priority;
        }
    }
}
