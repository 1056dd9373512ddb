namespace Common.Html.Elements
{
    /// <summary>
    /// The shape of output that has sections.
    /// </summary>
    public class HtmlSectionShape
    {
    }
}
