namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Creates the targets of a server's sessions, acting as the server identity it is made for.
    /// </summary>
    [Common.ObjectFactoryAttribute]
    public interface IServerTargetFactory : IExecutionTargetFactory
    {
    }
}
