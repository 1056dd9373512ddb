/*
 * Describes an HTTP handler factory whose clauses, read by the grammar in its attribute, fill six
 * untyped fields. The whole grammar sits inside repetition braces, so clauses may come in any
 * order and may repeat. A repeated clause overwrites the value its field held before.
 */
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Server
{
    [SyntaxSpecification(@"
        {
            FOR 
            (
                KeywordCollection . Argument = $ .
            |
                ALL . Argument = MakeString($) .
            )
        |
            ON CatalogSpecifier . Storage = $ .
        |
            DEFAULT LabelSyntax . DefaultResource = $ .
        |
            RESOURCE
            (
                ICommandWithPackageResult . Resource = $ .
            |
                PackageReference . Resource = $ .
            )
        |
            PUBLICATION LabelSyntax . Publication = $ .
        |
            PERMISSION PermissionSpecifier . AccessControl = $ .
        }
    ")]
    public class AttachmentPresenterHandlerFactory : HttpHandlerFactory
	{
		/// <summary>
		/// FOR sets this either to a keyword collection or to the string form of ALL made through
		/// MakeString.
		/// </summary>
		public object Argument;

		public object Storage;

		public object DefaultResource;

		public object Resource;

		public object AccessControl;

		public object Publication;
	}
}
