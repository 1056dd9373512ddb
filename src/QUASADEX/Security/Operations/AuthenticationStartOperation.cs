using System;
using Common;
using QUASADEX.Commands.Security;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security.Abstract;
using Security.Interfaces.Authentication;

namespace QUASADEX.Security.Operations
{
    /// <summary>
    /// AUTHENTICATION START: opens an authentication session for a method descriptor through the
    /// authentication manager, which picks the driver of the descriptor's method. A service
    /// identity on the command replaces the descriptor's; a session target given as manifest is
    /// the target the session is opened for, otherwise the requesting target.
    /// </summary>
    internal class AuthenticationStartOperation : StandardOperation
    {
        private IAuthenticationManagerConfiguration _manager;
        private AuthenticationStartCommand _node;

        protected IAuthenticationManagerConfiguration Manager => _manager ?? throw new ArgumentNullException();

        public AuthenticationStartOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {
        }

        public AuthenticationStartOperation WithManager(IAuthenticationManagerConfiguration manager)
        {
            _manager = manager;
            return this;
        }

        public AuthenticationStartOperation WithNode(AuthenticationStartCommand node)
        {
            _node = node;
            return this;
        }

        public IAuthenticationSession Execute()
        {
            var descriptor = _node?.Descriptor ?? throw new ArgumentException("E2109-40: authentication start requires a method descriptor.");

            if (_node.ServiceIdentity != null)
            {
                descriptor.ServiceIdentity = _node.ServiceIdentity;
            }

            var target = _node.Manifest as IExecutionTarget ?? Target;
            var session = Manager.Open(descriptor, target, EC.GetActingPrincipal());

            Log.Forward("M2109-41: authentication start {0} opened [{1}].", descriptor.MethodSpecifier, session);
            return session;
        }
    }
}
