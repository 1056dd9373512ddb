/*
 * Lists catalog URLs for a publication, built from one string or a parenthesized, comma-separated
 * list, with each string passed to WithURL.
 */
using System.Collections.Generic;
using Common;
using QUASADEX.Commands.Publication.Abstract;
using QUASADEX.Attributes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Publication.Elements
{
    /// <summary>
    /// Element is a named rule reused in both forms, so (a, b) calls WithURL twice, in order.
    /// </summary>
    [SyntaxSpecification(@"
        Element = 
        (
            general-string . WithURL(MakeString($)) .
        );

        (
            Element
        |
            '(' Element { ',' Element } ')'
        )
    ")]
    [SerializationSyntax(SyntaxIdentifier.PublicationCatalogTypeName)]
    [HtmlConverter("PublicationRecordToHtmlConverter")]
    public class PublicationCatalogElement : PublicationElement
    {

        [SerializationSyntax(1)]
        public List<string> URLs = new List<string>();
	
        public PublicationCatalogElement()
        {
        }

        /// <summary>
        /// With no arguments, the params array is empty and URLs stays empty; a null array makes
        /// AddRange throw.
        /// </summary>
        public PublicationCatalogElement(params string[] urls)
        {
            URLs.AddRange(urls);
        }

        /// <summary>
        /// Appends without checking for duplicates and returns this for chaining.
        /// </summary>
        public PublicationCatalogElement WithURL(string url)
        {
            URLs.Add(url);

            return this;
        }

    }
}
