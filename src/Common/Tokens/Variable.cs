namespace Common.Tokens
{
    /// <summary>
    /// A name written after a dollar sign, for example "$count" (in CFSL after an at sign,
    /// "@count"); Value includes the sign.
    /// </summary>
    public class Variable : IdentifierWithSuffix
    {
        public Variable(string value)
            : base(value)
        {
        }
    }
}
