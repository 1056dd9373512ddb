namespace QUASADEX.Commands
{
    /// <summary>
    /// A command that may still run while its execution target terminates.
    /// </summary>
    public interface ICommandAllowInTermination
    {
    }
}
