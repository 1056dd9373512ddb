namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// A target that runs a shell, where bare identity names are local and remote identities.
    /// </summary>
    public interface IShellExecutionTarget : IExecutionTarget
    {
    }
}
