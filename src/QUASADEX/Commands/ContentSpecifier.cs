/*
 * Abstract specifier that adds a content type, serialized as field 1, with a named HTML converter.
 */
namespace QUASADEX.Commands {
    using QUASADEX.Attributes;

    [HtmlConverter("ContentSpecifierToHtmlConverter")]
    public abstract class ContentSpecifier: Specifier {
        [SerializationSyntax(1)]
        public ContentType ContentType;
    }
}
