using Common;

using QUASADEX.Extensions;


using QUASADEX.Exceptions;
using QUASADEX.Identity.Domain.Events;

using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Interfaces.Identity;

using QUASADEX.Operations.Domain;

namespace QUASADEX.Identity.Domain.Implementation.HandleObject {
    /// <summary>
    /// Supports resource loading operations.
    /// </summary>
    internal abstract class DomainHandle035Loading : DomainHandle030Validation {
        /// <summary>
        /// Initializes a new instance of the DomainHandle class.
        /// </summary>
        /// <param name="et">Execution target.</param>
        protected DomainHandle035Loading(IExecutionTarget et) : base(et) {
        }
    }
}
