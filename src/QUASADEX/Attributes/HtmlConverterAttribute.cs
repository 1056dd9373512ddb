using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// Names the converter that renders the type as HTML; without a name the default converter
    /// renders it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Enum)]
    public class HtmlConverterAttribute : Attribute
    {
        public string ConverterTypeName { get; }

        public HtmlConverterAttribute(string typename = null)
        {
            ConverterTypeName = typename;
        }
    }
}
