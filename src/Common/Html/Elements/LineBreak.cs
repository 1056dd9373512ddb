namespace Common.Html.Elements
{
    /// <summary>
    /// A line break.
    /// </summary>
    public class LineBreak : HtmlElement
    {
        public override string TagName => "br";
    }
}
