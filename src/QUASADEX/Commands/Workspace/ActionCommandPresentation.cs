namespace QUASADEX.Commands.Workspace
{
    /// <summary>
    /// How the workspace presents an action.
    /// </summary>
    public enum ActionCommandPresentation
    {
        Default,
        EnablePage,
    }
}
