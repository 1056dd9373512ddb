namespace Common.Tokens
{
    /// <summary>
    /// The character '|'.
    /// </summary>
    public class VerticalBar : Token
    {
        public VerticalBar()
            : base("|")
        {
        }
    }
}
