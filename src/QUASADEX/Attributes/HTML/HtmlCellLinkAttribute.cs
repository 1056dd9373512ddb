using System;

namespace QUASADEX.Attributes.HTML
{
    /// <summary>
    /// Makes the cell a link to the value of the named member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HtmlCellLinkAttribute : Attribute
    {
        public string MemberName { get; }

        public HtmlCellLinkAttribute(string membername)
        {
            MemberName = membername;
        }
    }
}
