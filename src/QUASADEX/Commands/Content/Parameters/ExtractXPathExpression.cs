/*
 * XPath extraction rule. The syntax reads a label as an XPath, then takes XMLNS labels or WITH
 * bindings as namespace entries, a MATCH label, and commas that start further XPaths. Both lists
 * start null; their With methods create them on first use and return this.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Content.Parameters
{
    [Common.SyntaxSpecificationAttribute(@"
        Argument = LabelSyntax . WithXPath($) . ;

        Argument 
        {
            XMLNS LabelSyntax . WithNamespaceURI($) .
        |
            WITH XmlNamespaceBinding . WithNamespaceURI($) . 
        |
            MATCH LabelSyntax . Match = $ .
        |
            ',' Argument
        }
    ")]
	public class ExtractXPathExpression : QUASADEX.Commands.Content.Parameters.ExtractParameter
	{
		public System.Collections.Generic.List<object> XPath;

		/// <summary>
		/// Holds plain labels and XmlNamespaceBinding objects side by side.
		/// </summary>
		public System.Collections.Generic.List<object> NamespaceURIs;

		public object Match;
		
		public QUASADEX.Commands.Content.Parameters.ExtractXPathExpression WithXPath(object argument)
		{
			this.XPath = this.XPath ?? new System.Collections.Generic.List<object>();
			this.XPath.Add(argument);
			return this;
		}

		public QUASADEX.Commands.Content.Parameters.ExtractXPathExpression WithNamespaceURI(object argument)
		{
			this.NamespaceURIs = this.NamespaceURIs ?? new System.Collections.Generic.List<object>();
			this.NamespaceURIs.Add(argument);
			return this;
		}

		/// <summary>
		/// Wraps the prefix and URI in a binding and stores it through WithNamespaceURI.
		/// </summary>
		public QUASADEX.Commands.Content.Parameters.ExtractXPathExpression WithNamespaceBinding(string prefix, object nsuri)
		{
			return this.WithNamespaceURI(new QUASADEX.Commands.Content.Parameters.XmlNamespaceBinding
			{
				Prefix = prefix,
				NamespaceURI = nsuri
			});
		}
	}
}
