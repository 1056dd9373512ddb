namespace Common.Tokens
{
    /// <summary>
    /// Base of the token categories (brackets, separators, file delimiters...) that syntax may name
    /// instead of a single token kind.
    /// </summary>
    public abstract class TokenClass : Token
    {
        protected TokenClass(string value)
            : base(value)
        {
        }
    }
}
