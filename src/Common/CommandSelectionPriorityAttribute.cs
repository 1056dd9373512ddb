using System;

namespace Common
{
    /// <summary>
    /// Rank of a command among those its leading words leave open: the lowest priority is chosen.
    /// A command without it ranks after those that have it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class CommandSelectionPriorityAttribute : Attribute
    {
        public int Priority { get; }

        public CommandSelectionPriorityAttribute(int priority)
        {
            Priority = priority;
        }
    }
}
