namespace Common.Tokens
{
    /// <summary>
    /// The character '+'.
    /// </summary>
    public class PlusSign : Token
    {
        public PlusSign()
            : base("+")
        {
        }
    }
}
