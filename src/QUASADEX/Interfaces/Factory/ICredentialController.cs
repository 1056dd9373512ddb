namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the credential commands of an execution target.
    /// </summary>
    public interface ICredentialController
    {
    }
}
