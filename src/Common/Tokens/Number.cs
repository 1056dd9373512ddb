namespace Common.Tokens
{
    /// <summary>
    /// A word of digits.
    /// </summary>
    public abstract class Number : GeneralString
    {
        protected Number(string value)
            : base(value)
        {
        }
    }
}
