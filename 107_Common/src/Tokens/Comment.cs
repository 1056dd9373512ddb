namespace Common.Tokens
{
    /// <summary>
    /// A comment between /* and */.
    /// </summary>
    public class Comment : Token
    {
        public Comment(string value)
            : base(value)
        {
        }
    }
}
