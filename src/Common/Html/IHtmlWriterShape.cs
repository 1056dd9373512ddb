using Common.Html.Elements;

namespace Common.Html
{
    /// <summary>
    /// A writer that tells which shapes of output it supports.
    /// </summary>
    public interface IHtmlWriterShape
    {
        bool SupportShape(HtmlSectionShape shape);
    }
}
