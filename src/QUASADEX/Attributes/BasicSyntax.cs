namespace QUASADEX.Attributes
{
    /// <summary>
    /// Syntax identifiers of the basic commands, numbered in a block of their own; a value is taken
    /// as a SyntaxIdentifier.
    /// </summary>
    public enum BasicSyntax
    {
        IdentityInquiryCommand = 2000,
    }
}
