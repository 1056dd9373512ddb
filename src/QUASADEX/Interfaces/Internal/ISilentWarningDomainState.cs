namespace QUASADEX.Interfaces.Internal
{
    /// <summary>
    /// A domain state whose warnings are not reported.
    /// </summary>
    public interface ISilentWarningDomainState
    {
    }
}
