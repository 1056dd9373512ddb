namespace Common.Html.Elements
{
    /// <summary>
    /// An inline span.
    /// </summary>
    public class Span : HtmlElement
    {
        public override string TagName => "span";
    }
}
