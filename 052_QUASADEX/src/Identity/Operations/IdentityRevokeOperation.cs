using QUASADEX.Commands.Identity;
using QUASADEX.Interfaces;
using QUASADEX.Operations;

namespace QUASADEX.Identity.Operations
{
    /// <summary>
    /// Holds a revoke command node; no execution is defined here.
    /// </summary>
    public class IdentityRevokeOperation : StandardOperation
    {
        private IdentityRevokeCommand _node;

        public IdentityRevokeOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal) 
        { 
        
        }

        public IdentityRevokeOperation WithNode(IdentityRevokeCommand node)
        {
            _node = node;
            return this;
        }
    }
}
