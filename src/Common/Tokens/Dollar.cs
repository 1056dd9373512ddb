namespace Common.Tokens
{
    /// <summary>
    /// The character '$'.
    /// </summary>
    public class Dollar : Token
    {
        public Dollar()
            : base("$")
        {
        }
    }
}
