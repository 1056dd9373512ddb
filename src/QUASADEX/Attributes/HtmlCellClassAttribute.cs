using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// CSS class of the HTML table cell that shows the member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HtmlCellClassAttribute : Attribute
    {
        public string ClassName { get; }

        public HtmlCellClassAttribute(string classname)
        {
            ClassName = classname;
        }
    }
}
