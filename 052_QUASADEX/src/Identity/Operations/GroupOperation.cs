using Common;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Extensions;
using QUASADEX.Authentication.Extensions;
using QUASADEX.Commands.Authentication;
using QUASADEX.Interfaces.Authentication;
using Authentication;
using QUASADEX.Operations.Authentication;
using QUASADEX.Authentication.Deviations.Seals;
using QUASADEX.Commands.Extensions;
using QUASADEX.Commands.Authentication.Signatures;
using QUASADEX.Security;
using QUASADEX.TrustStatements.Factories;
using Security;
using QUASADEX.Commands;
using QUASADEX.Exceptions.Extensions;
using QUASADEX.StorageModel.Abstract;
using QUASADEX.Operations.Content;
using QUASADEX.ServiceModel;
using QUASADEX.ContentStream.Proxy;
using QUASADEX.Content;
using QUASADEX.Storage.Remoting;
using QUASADEX.Executables.Proxy;
using QUASADEX.Remoting;
using QUASADEX.Storage.Remoting.Proxy;
using QUASADEX.Security.Extensions;
using System.Security.Cryptography;
using QUASADEX.Cryptography;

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
