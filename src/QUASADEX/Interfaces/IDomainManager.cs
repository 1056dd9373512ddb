/*
 * Handle for domains that lists their status, gets or replaces the resolution strategy, looks up
 * or loads domain handles, and tests whether a specifier is superior.
 */
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Identity;


namespace QUASADEX.Interfaces
{
    public interface IDomainManager : IHandle
    {
        #region Members

        DomainStatusResultCollection GetDomainCollection(IExecutionContext ec);

        IDomainResolutionStrategy GetResolutionStrategy(IExecutionContext ec);

        /// <summary>
        /// Both takes and returns a strategy, under an execution context.
        /// </summary>
        IDomainResolutionStrategy SetResolutionStrategy(IExecutionContext ec, IDomainResolutionStrategy strategy);

        /// <summary>
        /// The createif and wait flags both default to true.
        /// </summary>
        IDomainHandle
        Lookup(IExecutionContext ec, DomainSpecifier domspec, bool createif = true, bool wait = true);

        /// <summary>
        /// An alternative to Lookup that is driven by load parameters.
        /// </summary>
        IDomainHandle Load(IExecutionContext ec, DomainLoadParameters parameters);

        bool IsSuperior(DomainSpecifier domspec);
        #endregion
    }
}
