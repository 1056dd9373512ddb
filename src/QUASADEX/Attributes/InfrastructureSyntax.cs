namespace QUASADEX.Attributes
{
    /// <summary>
    /// Syntax identifiers of the infrastructure specifiers, numbered in a block of their own; a value is taken
    /// as a SyntaxIdentifier.
    /// </summary>
    public enum InfrastructureSyntax
    {
        AnyDomainSpecifier = 3000,
        InternetDomainSpecifier,
    }
}
