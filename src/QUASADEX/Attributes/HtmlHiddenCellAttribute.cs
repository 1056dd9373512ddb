using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// Keeps the member out of the cells of an HTML table rendering.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HtmlHiddenCellAttribute : Attribute
    {
    }
}
