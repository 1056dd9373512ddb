namespace Common.Tokens
{
    /// <summary>
    /// A word that starts with a letter or underscore; Identifier is its plain form.
    /// </summary>
    public class IdentifierWithSuffix : Asset
    {
        public IdentifierWithSuffix(string value)
            : base(value)
        {
        }
    }
}
