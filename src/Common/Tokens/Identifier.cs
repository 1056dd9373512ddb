namespace Common.Tokens
{
    /// <summary>
    /// A word of letters, digits and underscores that starts with a letter or underscore.
    /// </summary>
    public class Identifier : IdentifierWithSuffix
    {
        public Identifier(string value)
            : base(value)
        {
        }
    }
}
