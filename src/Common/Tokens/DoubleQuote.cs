namespace Common.Tokens
{
    /// <summary>
    /// The quote that opens and closes a double quoted string.
    /// </summary>
    public class DoubleQuote : Token
    {
        public DoubleQuote(string value)
            : base(value)
        {
        }
    }
}
