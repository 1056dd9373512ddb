namespace Common
{
    /// <summary>
    /// How an <see cref="IHtmlWriter"/> writes a text: plain text is escaped, an itext is an
    /// internal text tag written as text, and a fragment is markup written as it is.
    /// </summary>
    public enum HtmlTextKind
    {
        plain,
        itext,
        Fragment
    }
}
