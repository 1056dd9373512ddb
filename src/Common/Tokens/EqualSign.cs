namespace Common.Tokens
{
    /// <summary>
    /// The character '='.
    /// </summary>
    public class EqualSign : Token
    {
        public EqualSign()
            : base("=")
        {
        }
    }
}
