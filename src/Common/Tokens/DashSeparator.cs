namespace Common.Tokens
{
    /// <summary>
    /// The character '-'.
    /// </summary>
    public class DashSeparator : Separator
    {
        public DashSeparator()
            : base("-")
        {
        }
    }
}
