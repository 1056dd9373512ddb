/*
 * Concrete JournaledOperation that takes its abstract EC from the constructor and throws
 * ArgumentNullException for a null context. The optional journal is passed to the base as the
 * parent journal.
 */
using QUASADEX.Interfaces;
using System;

namespace QUASADEX.Operations
{
    public class JournaledExecutionContextOperation : JournaledOperation
    {
        protected override IExecutionContext EC { get;  }

        public JournaledExecutionContextOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(journal ) 
        {
            EC = ec ?? throw new ArgumentNullException(nameof(ec));
        }

    }
}
