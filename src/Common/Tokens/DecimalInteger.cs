namespace Common.Tokens
{
    /// <summary>
    /// A run of decimal digits.
    /// </summary>
    public class DecimalInteger : Number
    {
        public DecimalInteger(string value)
            : base(value)
        {
        }
    }
}
