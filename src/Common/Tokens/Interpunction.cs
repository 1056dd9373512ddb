namespace Common.Tokens
{
    /// <summary>
    /// Punctuation that ends a phrase.
    /// </summary>
    public abstract class Interpunction : TokenClass
    {
        protected Interpunction(string value)
            : base(value)
        {
        }
    }
}
