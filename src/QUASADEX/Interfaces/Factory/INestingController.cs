namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the nesting commands of an execution target.
    /// </summary>
    public interface INestingController
    {
    }
}
