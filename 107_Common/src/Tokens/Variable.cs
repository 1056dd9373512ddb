namespace Common.Tokens
{
    /// <summary>
    /// A name written after a dollar sign, for example "$count"; Value includes the dollar sign.
    /// </summary>
    public class Variable : Asset
    {
        public Variable(string value)
            : base(value)
        {
        }
    }
}
