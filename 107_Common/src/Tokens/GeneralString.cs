namespace Common.Tokens
{
    /// <summary>
    /// An unquoted word of letters, digits and underscores.
    /// </summary>
    public class GeneralString : Token
    {
        public GeneralString(string value)
            : base(value)
        {
        }
    }
}
