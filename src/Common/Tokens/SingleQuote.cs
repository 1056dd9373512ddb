namespace Common.Tokens
{
    /// <summary>
    /// The quote that opens and closes a single quoted string.
    /// </summary>
    public class SingleQuote : Token
    {
        public SingleQuote(string value)
            : base(value)
        {
        }
    }
}
