/*
 * Maps a credential onto a principal through an authentication manager. Callers build the
 * operation with an execution context, supply the manager with WithManager and the command node
 * with WithNode, then call Execute. The principal and the credential are converted from the node
 * on first access, using the operation's execution context, and cached in fields. Both setters
 * must run before Execute.
 */
using QUASADEX.Interfaces;
using QUASADEX.Commands.Security;
using QUASADEX.Operations;
using Common;
using Common.Logging;
using System;

namespace QUASADEX.Security.Operations
{
    internal class AuthenticationManagerCredentialOperation : StandardOperation
    {
        private AuthenticationManagerCredentialCommand _node;
        private IAuthenticationManager _manager;
        private ICredentialObject _credential;
        private IPrincipalHandle _principal;

        protected IAuthenticationManager Manager
        {
            get
            {
                // Throws ArgumentNullException, with no message, when WithManager was never called
                // or was given null.
                return _manager ?? throw new ArgumentNullException();
            }
        }

        protected IPrincipalHandle Principal
        {
            get
            {
                // Converts only on the first read and returns the cached handle after that;
                // WithNode must already have run, because _node is dereferenced here.
                return _principal ?? (_principal = SecurityConverter.ConvertToPrincipalHandle(this.EC, _node.Principal));
            }
        }

        protected ICredentialObject Credential
        {
            get
            {
                return _credential ?? (_credential = CredentialConverter.ConvertToCredentialObject(this.EC, _node.Credential));
            }
        }

        public AuthenticationManagerCredentialOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {
            return;
        }

        public AuthenticationManagerCredentialOperation WithManager(IAuthenticationManager manager)
        {
            _manager = manager;
            return this;
        }

        public AuthenticationManagerCredentialOperation WithNode(AuthenticationManagerCredentialCommand node)
        {
            _node = node;
            return this;
        }

        /// <summary>
        /// The receiver is evaluated before the arguments, so a missing manager fails before either
        /// the principal or the credential is converted.
        /// </summary>
        public void Execute()
        {
            Manager.MapCredential(Principal, Credential);
        }
    }
}
