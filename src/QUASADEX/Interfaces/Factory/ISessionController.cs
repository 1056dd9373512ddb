namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the session commands of an execution target.
    /// </summary>
    public interface ISessionController
    {
    }
}
