using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// Writes the value of a property of the same object as an HTML attribute of the cell.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class HtmlAttributePropertyCellAttribute : Attribute
    {
        public string AttributeName { get; }

        public string PropertyName { get; }

        public HtmlAttributePropertyCellAttribute(string attributename, string propertyname)
        {
            AttributeName = attributename;
            PropertyName = propertyname;
        }
    }
}
