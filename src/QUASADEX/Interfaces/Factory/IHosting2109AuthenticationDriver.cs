namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// The authentication driver of the Hosting2109 method.
    /// </summary>
    public interface IHosting2109AuthenticationDriver : IAuthenticationServiceDriver
    {
    }
}
