using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// Names the user-interface script component that the HTML rendering of the result loads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HtmlComponentAttribute : Attribute
    {
        public string Component { get; }

        public HtmlComponentAttribute(string component)
        {
            Component = component;
        }
    }
}
