using Common.Html;

namespace Common
{
    /// <summary>
    /// Writes an HTML document: elements are begun and ended in nesting order, text goes into the
    /// element begun last.
    /// </summary>
    public interface IHtmlWriter
    {
        void Begin(HtmlElement element);

        void End(HtmlElement element);

        void Write(string text, HtmlTextKind kind);
    }
}
