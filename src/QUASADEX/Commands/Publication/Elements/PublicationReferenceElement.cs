/*
 * Publication element that refers to a key by label, with zero or more FOR clauses naming
 * reference kinds.
 */
using System.Collections.Generic;
using Common;
using QUASADEX.Commands.Publication.Abstract;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Publication.Elements
{
    [SyntaxSpecification(@"
        LabelSyntax . Key = $ .
        {
            FOR LabelSyntax . WithKind($) .
        }
    ")]
    [HtmlConverter("PublicationRecordToHtmlConverter")]
    public class PublicationReferenceElement : PublicationElement
    {
        public List<object> ReferenceKind;
        public object Key;

        /// <summary>
        /// Creates ReferenceKind on first call, so it stays null when no FOR clause appears;
        /// returns this for chaining.
        /// </summary>
        public PublicationReferenceElement WithKind(object argument)
        {
            ReferenceKind = ReferenceKind ?? new List<object>();
            ReferenceKind.Add(argument);

            return this;
        }
    }
}
