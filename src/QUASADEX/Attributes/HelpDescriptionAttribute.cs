using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// One-line description of the command shown in help.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HelpDescriptionAttribute : Attribute
    {
        public string Description { get; }

        public HelpDescriptionAttribute(string description)
        {
            Description = description;
        }
    }
}
