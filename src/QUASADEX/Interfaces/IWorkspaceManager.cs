namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Manages the workspace of an execution target.
    /// </summary>
    public interface IWorkspaceManager
    {
    }
}
