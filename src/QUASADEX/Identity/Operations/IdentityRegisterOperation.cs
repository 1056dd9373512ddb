/*
 * Registers a principal with an identity manager, accepting either a principal handle or a
 * certificate paired with a key store. The builder methods fill an IdentityRegisterCommand node,
 * the manager and the no-wait flag. Execute then runs ValidateArgument, which picks the Register
 * overload by argument type. The key store is converted lazily, and only the certificate path
 * reads it. WithManager must be called before Execute, since Manager throws when no manager was
 * set.
 */
using System;

using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Identity.Manager;
using QUASADEX.Commands.Catalog;
using QUASADEX.Exceptions;
using QUASADEX.Operations;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Security;
using QUASADEX.Converter;
using QUASADEX.Logging;
using QUASADEX.StereoTypes.Trust;
using Security;

namespace QUASADEX.Identity.Operations 
{
    internal class IdentityRegisterOperation : StandardOperation
    {
        /// <summary>
        /// Throws instead of yielding null, so a missing WithManager shows up at the first Register
        /// call.
        /// </summary>
        protected IIdentityManager Manager => _manager ?? throw new ArgumentNullException();

        /// <summary>
        /// When true, the handle overload is asked not to wait, and a null registration result is
        /// returned instead of raising E2160-13.
        /// </summary>
        private bool _nowait;

        private readonly Lazy<IKeyStoreHandle> _keystore;
        private IIdentityManager _manager;

        private readonly Lazy<IPrincipalHandle> _principal;

        protected IdentityRegisterCommand Node { get; private set; } 

		protected IPrincipalHandle Argument => _principal.Value; 

        protected IKeyStoreHandle KeyStore => _keystore.Value;

        public IdentityRegisterOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {
            Node = new IdentityRegisterCommand();
            // The Lazy wrappers defer conversion until first read, so WithArgument and
            // WithKeyStore can still change the node after construction.
            _principal = new Lazy<IPrincipalHandle>(ValidateArgument);
            _keystore = new Lazy<IKeyStoreHandle>(ValidateKeyStore);

        }

        public IdentityRegisterOperation WithManager(IIdentityManager manager)
        {
            _manager = manager;
            return this;
        }

        public IdentityRegisterOperation WithArgument(Object argument)
        {
            Node.Argument = argument;
            return this;
        }

        public IdentityRegisterOperation WithKeyStore(Object argument)
        {
            Node.KeyStore = argument;
            return this;
        }

        public IdentityRegisterOperation WithNoWait( bool argument )
        {
            _nowait = argument;
            return this;
        }

        public IPrincipalHandle Execute()
        {
            try
            {
                return ValidateArgument();
            }
            finally             {

            }

        }

        /// <summary>
        /// Asks the execution context to qualify trust for the principal with an AcceptPrincipal
        /// request and reports true only when the response is an AcceptStatement.
        /// </summary>
        private bool IsPrincipalTrustedForDefault( IPrincipalHandle result )
        {

            var response = EC.QualifyTrust(null, result, new AcceptPrincipal());

            return response is QUASADEX.Trust.AcceptStatement;

        }

        private void ValidateOptions()
        {

        }

        private IPrincipalHandle ValidateArgument()
        {

            var argument = Node.Argument;

            IPrincipalHandle result;

            if (argument is IPrincipalHandle argumentHandle)
            {
                // The second argument requests waiting unless no-wait was set.
                result = Manager.Register(argumentHandle, !_nowait);
            }
            else if (argument is ICertificate argumentCertificate)
            {
                // Certificate registration also needs the execution context and the key store;
                // KeyStore is null when none was supplied.
                result = Manager.Register(EC, KeyStore, argumentCertificate);
            }
            else 
            {
                // Any argument that is neither a principal handle nor a certificate is rejected
                // with E2160-10.
                throw new ArgumentException("E2160-10: cannot use [" + argument + "] as a principal.");
            }

            // A null result counts as a failure only in waiting mode.
            if ( result == null && !_nowait )
            {
                throw new Exception("E2160-13: identity manager failed to register [" + argument + "].");
            }

            return result;

        }

        private IKeyStoreHandle ValidateKeyStore()
        {

            IKeyStoreHandle result = null;

            // Without a key store in the node, no conversion runs and the result stays null.
            if (Node.KeyStore != null)
            {
                result = SecurityConverter.ConvertToKeyStoreHandle(EC, Node.KeyStore);
            }
            else
            {
                result = null;
            }

            return result;

        }


    }
}
