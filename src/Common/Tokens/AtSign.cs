namespace Common.Tokens
{
    /// <summary>
    /// The character '@'.
    /// </summary>
    public class AtSign : Token
    {
        public AtSign()
            : base("@")
        {
        }
    }
}
