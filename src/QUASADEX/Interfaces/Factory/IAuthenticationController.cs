namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the authentication commands of an execution target.
    /// </summary>
    public interface IAuthenticationController
    {
    }
}
