namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Base of the anchors that a namespace or catalog is rooted at.
    /// </summary>
    public abstract class Anchor
    {
    }
}
