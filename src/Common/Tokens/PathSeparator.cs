namespace Common.Tokens
{
    /// <summary>
    /// The character '/'.
    /// </summary>
    public class PathSeparator : Separator
    {
        public PathSeparator()
            : base("/")
        {
        }
    }
}
