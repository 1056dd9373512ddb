namespace QUASADEX.Interfaces
{
    /// <summary>
    /// The context a domain handle runs its own commands in: work in it does not wait on domain
    /// handles, so the handle cannot block on its own pending events.
    /// </summary>
    [Common.ObjectFactoryAttribute]
    public interface IDomainHandleNoWaitContext : IExecutionContext
    {
    }
}
