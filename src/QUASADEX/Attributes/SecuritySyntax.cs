namespace QUASADEX.Attributes
{
    /// <summary>
    /// Syntax identifiers of the security elements, numbered in a block of their own; a value is taken
    /// as a SyntaxIdentifier.
    /// </summary>
    public enum SecuritySyntax
    {
        IdentityReference = 4000,
    }
}
