namespace QUASADEX.Language.Syntax
{
    using QUASADEX.Interfaces;
    using QUASADEX.StereoTypes.Language;

    /// <summary>
    /// This is the node to represent a null literal.
    /// </summary>
    public class NullSyntax : ConstantSyntax
    {
    }
}
