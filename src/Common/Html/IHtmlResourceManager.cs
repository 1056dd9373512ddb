namespace Common.Html
{
    /// <summary>
    /// The resources (texts, styles, scripts) an HTML rendering uses.
    /// </summary>
    public interface IHtmlResourceManager
    {
    }
}
