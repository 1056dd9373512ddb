/*
 * Abstract result shape of key, header, content, icon and error, rendered to HTML by a named
 * converter.
 */
namespace QUASADEX.Commands {
    using QUASADEX.Attributes;

    [HtmlConverter("CommandResultToHtmlConverter")]
    public abstract class Indication {
        public string Key;
        public object Header;
        public object Content;
        public string Icon;
        public object Error;
    }
}
