using System;

namespace QUASADEX.Attributes.HTML
{
    /// <summary>
    /// CSS class of the data rows of the HTML table that lists the type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HtmlDataRowClassNameAttribute : Attribute
    {
        public string ClassName { get; }

        public HtmlDataRowClassNameAttribute(string classname)
        {
            ClassName = classname;
        }
    }
}
