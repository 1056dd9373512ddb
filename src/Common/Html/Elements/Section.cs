namespace Common.Html.Elements
{
    /// <summary>
    /// A section of a document.
    /// </summary>
    public class Section : HtmlElement
    {
        public override string TagName => "section";
    }
}
