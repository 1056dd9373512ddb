namespace Common.Tokens
{
    /// <summary>
    /// The character '#'.
    /// </summary>
    public class Sharp : Token
    {
        public Sharp()
            : base("#")
        {
        }
    }
}
