/*
 * Publication element holding a timestamp and an optional qualifier, parsed in any order and
 * serialized qualifier first.
 */
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Publication.Elements
{
    [SyntaxSpecification(@"
        {
            QUALIFIER LabelSyntax . Qualifier = $ .
        |
            DATETIME TimeSpecifierSyntax . TimeStamp = $ .
        }
    ")]
    [HtmlConverter("PublicationRecordToHtmlConverter")]
    [SerializationSyntax(SyntaxIdentifier.PublicationTimestampTypeName)]
    public class PublicationTimestampElement : PublicationElement
    {
        [SerializationSyntax(1)]
        public object Qualifier;

        [SerializationSyntax(2)]
        public object TimeStamp;

        public PublicationTimestampElement() {}

        /// <summary>
        /// Prints the timestamp before the qualifier, the reverse of the serialization order; nulls
        /// print as empty, for example PublicationTimestampElement(, ).
        /// </summary>
        public override string ToString()
        {
            return this.GetType().Name + "(" + (this.TimeStamp != null ? this.TimeStamp.ToString() : null) + ", " + (this.Qualifier != null ? this.Qualifier.ToString() : null) + ")";
        }
    }
}
