namespace Common.Tokens
{
    /// <summary>
    /// The character '*'.
    /// </summary>
    public class Asterisk : Token
    {
        public Asterisk()
            : base("*")
        {
        }
    }
}
