namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// A web client created for an execution target.
    /// </summary>
    [Common.ObjectFactoryAttribute]
    public interface IExecutionTargetWebClient : IWebClient
    {
    }
}
