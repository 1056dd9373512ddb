namespace QUASADEX.Commands.Namespace.Parameters
{
    /// <summary>
    /// What an invalidation of namespace handles or paths covers.
    /// </summary>
    public class NamespaceInvalidateOptions
    {
    }
}
