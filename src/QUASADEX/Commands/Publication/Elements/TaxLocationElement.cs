/*
 * Postal location carrying a tax number and a nested postal Location parsed after AT.
 */
using Common;

namespace QUASADEX.Commands.Publication.Elements
{
    [SyntaxSpecification(@"
        LabelSyntax . TaxNumber = $ .
        AT PostalLocationElement . Location = $ .
    ")]
    public class TaxLocationElement : PostalLocationElement
    {
        /// <summary>
        /// Inherits the address fields, but its grammar fills only TaxNumber and this separate
        /// Location.
        /// </summary>
        public PostalLocationElement Location;
        public string TaxNumber;
    }
}
