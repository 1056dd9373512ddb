namespace Common.Html.Elements
{
    /// <summary>
    /// A heading.
    /// </summary>
    public class Heading : HtmlElement
    {
        public override string TagName => "h1";
    }
}
