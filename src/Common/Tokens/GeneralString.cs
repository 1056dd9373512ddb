namespace Common.Tokens
{
    /// <summary>
    /// A word of letters, digits and underscores, or a string read from several tokens.
    /// </summary>
    public class GeneralString : BaseString
    {
        public GeneralString(string value)
            : base(value)
        {
        }
    }
}
