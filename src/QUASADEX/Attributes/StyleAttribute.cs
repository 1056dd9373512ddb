using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// Style the stereotype is shown with, in the given style language.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class StyleAttribute : Attribute
    {
        public string Style { get; }

        public string Language { get; }

        public StyleAttribute(string style, string language)
        {
            Style = style;
            Language = language;
        }
    }
}
