namespace QUASADEX.Commands.Workspace
{
    /// <summary>
    /// The commands of an action menu, beside ActionMenuSeparator.
    /// </summary>
    public class ActionMenuCommandList
    {
    }
}
