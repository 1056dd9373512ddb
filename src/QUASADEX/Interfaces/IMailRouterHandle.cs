namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A handle to the mail router of an execution target.
    /// </summary>
    public interface IMailRouterHandle
    {
    }
}
