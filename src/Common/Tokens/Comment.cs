namespace Common.Tokens
{
    /// <summary>
    /// A comment: text between /* and */, or from -- to the end of the line.
    /// </summary>
    public class Comment : Token
    {
        public Comment(string value)
            : base(value)
        {
        }
    }
}
