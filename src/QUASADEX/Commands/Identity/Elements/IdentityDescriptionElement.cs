using QUASADEX.Attributes;
using Common;

namespace QUASADEX.Commands.Identity.Elements
{
    /// <summary>
    /// Description element of an identity
    /// </summary>
    [SyntaxSpecification(@"
        {
            ContentSpecifier . Content = $ .
        |
            FOR LabelSyntax . Kind = $ .
        }
    ")]
    [HtmlConverter("IdentityToHtmlConverter")]
    public class IdentityDescriptionElement : IdentityInformationElement
    {
        /// <summary>
        /// Kind of the description
        /// </summary>
        public object Kind;

        /// <summary>
        /// Content of the description
        /// </summary>
        public object Content;
    }

    /// <summary>
    /// Display name element of an identity
    /// </summary>
    [SyntaxSpecification(@"
        general-string . CommonName = $ .
    ")]
    public class IdentityDisplayNameElement : IdentityInformationElement
    {
        /// <summary>
        /// Displayed name
        /// </summary>
        public string CommonName;
    }
}
