/*
 * Looks up a service locator, acting as the identity named in the command node. WithNode stores
 * the node and sets the actor from its identity. Execute asks the required actor for the locator
 * of the node's service specifier, which defaults to a storage service.
 */
using System;

using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;

namespace QUASADEX.Identity.Operations
{
    internal class IdentityServiceInquiryOperation : StandardOperation
    {

        public override Boolean UseDefaultIdentity => true;

        private IdentityServiceInquiryCommand _node;

        /// <summary>
        /// A null service in the node means a storage service specifier.
        /// </summary>
        protected ServiceSpecifier ServiceSpecifier => _node.Service ?? new StorageServiceSpecifier();

        public IdentityServiceInquiryOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal) 
        {

        }

        public IdentityServiceInquiryOperation WithNode(IdentityServiceInquiryCommand node)
        {
            _node = node;
            // The actor is taken from the node, so WithNode must be called before Execute.
            SetActor(_node.Identity);
            return this;
        }

        public ServiceLocator Execute()
        {
            try
            {
                // ActorRequired comes from the base operation, and the specifier is read from the
                // node at this point.
                return ActorRequired.GetServiceLocator(ServiceSpecifier);
            }
            finally
            {
            }
        }



    }
}
