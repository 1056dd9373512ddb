namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the client commands of an execution target.
    /// </summary>
    public interface IClientController
    {
    }
}
