/*
 * Registers a handler type for an XML namespace, optionally limited to the local names listed
 * after ELEMENTS. The syntax ends with WITH and a runtime type reference.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Content
{
    [Common.SyntaxSpecificationAttribute(@"
        general-string . Namespace = $ . 
        [
            ELEMENTS
            general-string . AddLocalName($) .
        ]
        WITH 
        RuntimeTypeReference . HandlerType = $ .
    ")]
	public class XmlContentTypeRegisterCommand : QUASADEX.Commands.Content.ContentTypeRegisterCommandBase
	{
		public string Namespace;

		public object HandlerType;

		/// <summary>
		/// Relies on LocalNames being initialized inline.
		/// </summary>
		private void AddLocalName(string name) => this.LocalNames.Add(name);

		public System.Collections.Generic.List<string> LocalNames = new System.Collections.Generic.List<string>();
	}
}
