/*
 * Defines a key/value publication attribute, parsed from a string key and one of three value
 * forms, and serialized as Key then Value.
 */
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Publication.Elements
{
    /// <summary>
    /// The value is a label, a ContentSpecifier after CONTENT, or a SessionIdentifierTemplate after
    /// IDENTIFIER; exactly one of these must follow the key.
    /// </summary>
    [SyntaxSpecification(@"
        general-string . Key = $ .
        (
            LabelSyntax . Value = $ .
        |
            CONTENT ContentSpecifier . Value = $ .
        |
            IDENTIFIER SessionIdentifierTemplate . Value = $ .
        )
    ")]
    [SerializationSyntax(SyntaxIdentifier.PublicationAttributeTypeName)]
    [HtmlConverter("PublicationRecordToHtmlConverter")]
    public class PublicationAttributeElement : PublicationElement, IPackageElement
    {
        [SerializationSyntax(1)]
        public string Key;

        [SerializationSyntax(2)]
        public object Value;

        public PublicationAttributeElement() {}

        public PublicationAttributeElement(string key, object value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Shows only the key, for example PublicationAttributeElement(color); the value is left
        /// out.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + "(" + Key + ")";
        }
    }
}
