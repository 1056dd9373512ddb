namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the server commands of an execution target.
    /// </summary>
    public interface IServerController
    {
    }
}
