/*
 * Abstract base for group operations such as group creation. It adds nothing to StandardOperation
 * and only passes the execution context and optional journal writer through its constructor.
 */
using Common;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Extensions;
using QUASADEX.Security;
using Security;
using QUASADEX.Commands;
using System.Security.Cryptography;

namespace QUASADEX.Identity.Operations
{
    // Create Group on Principal
    internal abstract class GroupOperation : StandardOperation
    {
        #region Initialization

        public GroupOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {
            ;
        }

        #endregion Initialization
    }
}
