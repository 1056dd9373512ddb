using System;

namespace Common
{
    /// <summary>
    /// The priority of a command class when several commands fit the same input.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandSelectionPriorityAttribute : Attribute
    {
        public CommandSelectionPriorityAttribute(int priority)
        {
            Priority = priority;
        }

        public int Priority { get; }
    }
}
