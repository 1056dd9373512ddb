/*
 * Text, markup and source-code content types form an inheritance tree under TextContentType, with
 * MIME strings, extensions and syntax markers attached as attributes. Inheritance-based checks
 * such as ContentTypeSet.Contains therefore treat the HTML and XML types as markup and source
 * code, while JSON, plain text and DNS zone files count as text but not as source code.
 */
using Common;
using QUASADEX.Attributes;
using QUASADEX.ContentTypes.Abstract;

namespace QUASADEX.ContentTypes.Text
{
    [FileExtension(".zone")]
    [MimeType("application/x-dns-zone")]
    public class DnsZoneFileContentType:TextContentType {}

    [FileExtension (".txt"), FileExtension (".text")]
    [MimeType("text/plain"), SyntaxSpecification(), SerializationSyntax (QUASADEX.Attributes.SyntaxIdentifier.QUASADEX173Plain)]
    public class PlainTextContentType:TextContentType {}

    /// <summary>
    /// Derives from ContentType, not TextContentType, and shares its MIME string with
    /// UnspecifiedContentType.
    /// </summary>
    [MimeType ("application/octet-stream")]
    [SyntaxSpecification]
    public class OctetStreamContentType:ContentType {}

    /// <summary>
    /// Also implements ResourceContentType, so every source-code subtype (C#, TypeScript, SQL,
    /// stylesheets, script and markup) carries that marker.
    /// </summary>
    public class SourceCodeContentType:TextContentType, ResourceContentType
    {}

    [FileExtension(".cs")]
    public class CSharpSourceCodeContentType:SourceCodeContentType
    {}

    [FileExtension(".ts")]
    public class TypeScriptSourceCodeContentType:SourceCodeContentType
    {}

    [FileExtension (".sql")]
    public class SQLSourceCodeContentType : SourceCodeContentType
    { }

    /// <summary>
    /// Derives straight from TextContentType, so it is not a SourceCodeContentType.
    /// </summary>
    [MimeType ("application/json")]
    [FileExtension (".json")]
    [SyntaxSpecification]
    public class JsonContentType:TextContentType {}

    public class StylesheetContentType:SourceCodeContentType
    {}

    [MimeType("text/css")]
    [FileExtension(".css")]
    [SyntaxSpecification]
    public class CssStylesheetContentType:StylesheetContentType
    {}

    [MimeType("application/javascript")]
    [FileExtension(".js")]
    [SyntaxSpecification]
    public class JavaScriptContentType:SourceCodeContentType
    {}

    /// <summary>
    /// Parent of the HTML and XML types, which places them under SourceCodeContentType.
    /// </summary>
    public class MarkupContentType:SourceCodeContentType
    {}

    /// <summary>
    ///     <see href="http://www.w3.org/TR/html5/the-html-syntax.html#the-html-syntax">Syntax section of HTML specification</see>
    /// </summary>
    [MimeType("text/html"), MimeType("application/xhtml+xml", 1)]
    [FileExtension(".html"), FileExtension(".htm")]
    [SyntaxSpecification]
    [SerializationSyntax (QUASADEX.Attributes.SyntaxIdentifier.QUASADEX188HTML)]
    public class HtmlContentType:MarkupContentType { }

    /// <summary>
    /// Reserved for universal XML declaration/content formats.
    /// </summary>
    [MimeType ("text/xml")]
    public class XmlContentType : MarkupContentType
    {}

    /// <summary>
    /// Carries the same text/xml MIME string as XmlContentType and adds the .xml extension.
    /// </summary>
    [MimeType ("text/xml")]
    [FileExtension(".xml")]
    public class XmlTextContentType : XmlContentType
	{}

    /// <summary>
    /// An XSD .NET schema.
    /// </summary>
    [FileExtension(".xsd")]
	public class XmlSchemaContentType:XmlContentType
	{}

    /// <summary>
    /// Uses application/xml, the only XmlContentType subclass here whose MIME string differs from
    /// text/xml.
    /// </summary>
    [MimeType("application/xml")]
    public class ApplicationXmlContentType:XmlContentType {}

    [FileExtension(".xslt")]
    public class XsltContentType:XmlContentType
    {}
}
