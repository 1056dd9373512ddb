/*
 * Publication element whose Content is parsed from a ContentSpecifier and serialized through the
 * inherited Content field.
 */
using Common;
using QUASADEX.Commands.Publication.Abstract;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Publication.Elements
{
    [SyntaxSpecification(@"
        ContentSpecifier . Content = $ .
    ")]
    [HtmlConverter("PublicationRecordToHtmlConverter")]
    [SerializationSyntax(SyntaxIdentifier.PublicationCommentTypeName)]
    public class PublicationCommentElement : PublicationContentElement
    {
    }
}
