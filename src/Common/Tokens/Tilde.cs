namespace Common.Tokens
{
    /// <summary>
    /// The character '~'.
    /// </summary>
    public class Tilde : Token
    {
        public Tilde()
            : base("~")
        {
        }
    }
}
