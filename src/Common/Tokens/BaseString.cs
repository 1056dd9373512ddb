namespace Common.Tokens
{
    /// <summary>
    /// Base of every string token: words, numbers, quoted strings and strings joined from several
    /// tokens.
    /// </summary>
    public abstract class BaseString : Token
    {
        protected BaseString(string value)
            : base(value)
        {
        }
    }
}
