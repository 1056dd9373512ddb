namespace Common.Html
{
    /// <summary>
    /// An HTML writer whose output a browser reads.
    /// </summary>
    public interface IBrowserHtmlWriter : IHtmlWriter
    {
    }
}
