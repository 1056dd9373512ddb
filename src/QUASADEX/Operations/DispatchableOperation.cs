/*
 * Abstract StandardOperation whose subclasses must implement DispatchTo for a given execution
 * target.
 */
using QUASADEX.Interfaces;

namespace QUASADEX.Operations
{
    public abstract class DispatchableOperation : StandardOperation
    {
        public DispatchableOperation ( IExecutionContext ec, OperationJournalWriter journal = null ) : base ( ec, journal ) {}

        public abstract void DispatchTo(IExecutionTarget target);

    }
}
