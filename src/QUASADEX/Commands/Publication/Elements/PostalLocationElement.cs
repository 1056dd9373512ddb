/*
 * Describes a postal address whose fields a repeated keyword grammar fills in any order, with
 * extra key/value attributes collected in a list created on first use. Parsed attribute elements
 * go through the private AddAttribute, and code adds them with the chaining WithAttribute.
 */
using System;
using System.Collections.Generic;
using Common;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Attributes;
using QUASADEX.ContentTypes.Text;

namespace QUASADEX.Commands.Publication.Elements
{
    /// <summary>
    /// LOCALITY and CITY both set Locality, so the later clause wins. The grammar names
    /// AddAttribute even though it is private.
    /// </summary>
    [HtmlConverter("AddressBookToHtmlConverter")]
    [SyntaxSpecification(@"
        {
            NAME LabelSyntax . CommonName = $ .
        |
            COUNTRY LabelSyntax . Country = $ .
        |
            LOCALITY LabelSyntax . Locality = $ .
        |
            STREET LabelSyntax . StreetAddress = $ .
        |
            CITY LabelSyntax . Locality = $ .
        |
            POSTALCODE LabelSyntax . PostalCode = $ .
        |
            PROVINCE LabelSyntax . StateOrProvince = $ .
        |
            PublicationAttributeElement . AddAttribute($) .
        }
    ")]
    public class PostalLocationElement : NaturalLocationElement
    {
        public object CommonName;
        /// <summary>
        /// Fields that the grammar does not name, such as AddressLine1, FirstName, Organization,
        /// POBox, PhoneNumber and Email, are set only by code.
        /// </summary>
        public object AddressLine1;
        public object FirstName;
        public object Organization;
        public object OrganizationalUnit;
        public object POBox;
        public object StreetAddress;
        public object PostalCode;
        public object Locality;
        public object StateOrProvince;
        public object Country;
        public List<object> Attributes;
        public object PhoneNumber;
        public object Email;
        public string Origin;

        /// <summary>
        /// Creates Attributes on first use, so it stays null until an attribute is added.
        /// </summary>
        private void AddAttribute(object argument)
        {
            Attributes = Attributes ?? new List<Object>();
            Attributes.Add(argument);
        }

        /// <summary>
        /// Wraps the name and value in a PublicationAttributeElement and returns this for chaining.
        /// </summary>
        public PostalLocationElement WithAttribute(string name, object value)
        {
            AddAttribute(new PublicationAttributeElement { Key = name, Value = value });

            return this;
        }
    }

}
