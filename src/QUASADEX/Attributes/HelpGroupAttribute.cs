using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// Help group that lists the command and the commands derived from it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HelpGroupAttribute : Attribute
    {
        public string Group { get; }

        public HelpGroupAttribute(string group)
        {
            Group = group;
        }
    }
}
