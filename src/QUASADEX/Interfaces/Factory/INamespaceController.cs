namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the namespace commands of an execution target.
    /// </summary>
    public interface INamespaceController
    {
    }
}
