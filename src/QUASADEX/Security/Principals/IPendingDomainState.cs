namespace QUASADEX.Security.Principals
{
    /// <summary>
    /// A domain state of a principal whose domain is still being qualified.
    /// </summary>
    public interface IPendingDomainState
    {
    }
}
