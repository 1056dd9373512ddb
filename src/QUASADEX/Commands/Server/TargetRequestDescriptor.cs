namespace QUASADEX.Commands.Server
{
    /// <summary>
    /// Describes a request that the server hands to an execution target.
    /// </summary>
    public class TargetRequestDescriptor
    {
    }
}
