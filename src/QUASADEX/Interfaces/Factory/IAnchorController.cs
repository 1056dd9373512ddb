namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the anchors of an execution target.
    /// </summary>
    public interface IAnchorController
    {
    }
}
