namespace QUASADEX.Interfaces
{
    /// <summary>
    /// An object of the workspace.
    /// </summary>
    public interface IWorkspaceObject
    {
    }
}
