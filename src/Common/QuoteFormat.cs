namespace Common
{
    /// <summary>
    /// How <see cref="StringExtensions.Quote"/> marks a text: General (the default) in double
    /// quotes, Apostrophe in single quotes, Semantic in typographic quotes, None not at all.
    /// </summary>
    public enum QuoteFormat
    {
        Default,
        General = Default,
        None,
        Apostrophe,
        Semantic
    }
}
