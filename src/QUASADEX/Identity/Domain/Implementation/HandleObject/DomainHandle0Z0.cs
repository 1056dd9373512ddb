/*
 * Adds nothing to the storage-handling domain handle below it and only passes the execution target
 * to that handle's constructor.
 */
namespace QUASADEX.Identity.Domain.Implementation.HandleObject
{
    using QUASADEX.Identity.Domain;
    using QUASADEX.Identity.Domain.Implementation;

    internal abstract class DomainHandle0Z0 : DomainHandle080Storage
    {
        protected DomainHandle0Z0(IExecutionTarget et)
            : base(et)
        {
        }
    }
}
