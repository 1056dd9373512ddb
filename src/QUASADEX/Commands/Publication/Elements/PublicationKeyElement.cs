/*
 * Publication element holding a key identifier, parsed from an expression or set in code from a
 * string or a BinaryIdentifier.
 */
using Common;
using QUASADEX.Commands.Publication.Abstract;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Publication.Elements
{
    [SyntaxSpecification(@"
        ExpressionSyntax . Identifier = $ .
    ")]
    [HtmlConverter("PublicationRecordToHtmlConverter")]
    [SerializationSyntax(SyntaxIdentifier.PublicationKeyTypeName)]
    public class PublicationKeyElement : PublicationElement
    {
        [SerializationSyntax(1)]
        public object Identifier;

        public PublicationKeyElement() {}

        /// <summary>
        /// Chains to the empty constructor, then stores the string as Identifier.
        /// </summary>
        public PublicationKeyElement(string key) : this()
        {
            this.Identifier = key;
        }

        public PublicationKeyElement(BinaryIdentifier key) : this()
        {
            this.Identifier = key;
        }

        /// <summary>
        /// A null Identifier prints as PublicationKeyElement().
        /// </summary>
        public override string ToString()
        {
            return this.GetType().Name + "(" + (this.Identifier != null ? this.Identifier.ToString() : null) + ")";
        }

    }
}
