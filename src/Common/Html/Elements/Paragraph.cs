namespace Common.Html.Elements
{
    /// <summary>
    /// A paragraph.
    /// </summary>
    public class Paragraph : HtmlElement
    {
        public override string TagName => "p";
    }
}
