namespace QUASADEX.Commands.Workspace
{
    /// <summary>
    /// Describes an action of the workspace: the command it runs and how it is shown.
    /// </summary>
    public class ActionCommandDescriptor
    {
    }
}
