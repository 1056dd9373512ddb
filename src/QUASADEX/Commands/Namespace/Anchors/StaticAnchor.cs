using QUASADEX.Attributes;
using QUASADEX.Attributes.HTML;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;

using Common;
using QUASADEX;

namespace QUASADEX.Commands.Namespace.Anchors
{
	/*****************************************************************************************/
	[SyntaxSpecification(@"
        LabelSyntax . Value = $ .
    ")]
	[SerializationSyntax (QUASADEX.Attributes.SyntaxIdentifier.NamespaceStaticAnchor)]
	[HtmlConverter("AnchorToHtmlConverter")]
	public class StaticAnchor : Anchor
	{
		/*****************************************************************************************/
		[SerializationSyntax (1)]
		public object Value;

		/*****************************************************************************************/
		public StaticAnchor() {}

		/*****************************************************************************************/
		public StaticAnchor(object value) { Value = value; }

		/*****************************************************************************************/
		public StaticAnchor(byte[] value) { Value = value; }

		/*****************************************************************************************/
		public StaticAnchor(BinaryIdentifier value) { Value = value; }

		/*****************************************************************************************/
		public override string ToString() { return this.GetType().Name + "(" + (Value?.ToString()) + ")"; }
	}	
}
