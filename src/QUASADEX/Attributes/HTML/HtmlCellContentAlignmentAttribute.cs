using System;

namespace QUASADEX.Attributes.HTML
{
    /// <summary>
    /// Aligns the content of the HTML cell that shows the member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HtmlCellContentAlignmentAttribute : Attribute
    {
        public HorizontalContentAlignment Alignment { get; }

        public HtmlCellContentAlignmentAttribute(HorizontalContentAlignment alignment)
        {
            Alignment = alignment;
        }
    }
}
