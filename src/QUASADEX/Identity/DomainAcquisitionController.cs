/*
 * Reports the command types of the domain acquisition set. It runs a domain acquisition by
 * building an operation on the given execution context, attaching the request, executing the
 * operation and returning its response unchanged.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Identity.Acquisition;
using QUASADEX.Configuration.CommandTypeSets;
using QUASADEX.Identity.Operations;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;
using System;
using System.Collections.Generic;

namespace QUASADEX.Identity
{
    internal class DomainAcquisitionController : IExecutionControllerCommands, IDomainAcquisitionController
    {
        public IEnumerable<Type> GetCommands()
        {
            return new DomainAcquisitionCommandTypeSet().GetTypes();
        }

        protected virtual DomainAcquisitionResponse ExecuteDomainAcquisition(IExecutionContext ec, DomainAcquisitionRequest node)
        {
            var r = new DomainAcquisitionOperation(ec)
                .WithRequest(node)
                .Execute();

            return r;
        }

    }
}
