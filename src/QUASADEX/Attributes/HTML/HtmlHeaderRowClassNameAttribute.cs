using System;

namespace QUASADEX.Attributes.HTML
{
    /// <summary>
    /// CSS class of the header row of the HTML table that lists the type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HtmlHeaderRowClassNameAttribute : Attribute
    {
        public string ClassName { get; }

        public HtmlHeaderRowClassNameAttribute(string classname)
        {
            ClassName = classname;
        }
    }
}
