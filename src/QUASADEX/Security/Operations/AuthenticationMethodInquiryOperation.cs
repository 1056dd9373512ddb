/*
 * Queries an authentication manager configuration for the authentication methods that match an
 * optional domain and group. The answer is wrapped in an AuthenticationMethodCollection. The
 * fluent With methods store the manager, a domain that is converted when it is set, and a raw
 * group string. Execute reads these values and makes one QueryMethods call.
 */
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security.Abstract;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using Common;
using System;

namespace QUASADEX.Security.Operations
{
    internal class AuthenticationMethodInquiryOperation : StandardOperation
    {
        private IAuthenticationManagerConfiguration _manager;
        private DomainSpecifier _domspec;
        private string _group;

        protected DomainSpecifier Domain
        {
            get
            {
                return _domspec;
            }
        }

        protected IAuthenticationManagerConfiguration Manager
        {
            get
            {
                return _manager ?? throw new ArgumentNullException();
            }
        }

        public AuthenticationMethodInquiryOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {
            return;
        }

        public AuthenticationMethodInquiryOperation WithManager(IAuthenticationManagerConfiguration manager)
        {
            _manager = manager;
            return this;
        }

        public AuthenticationMethodInquiryOperation WithDomain(object argument)
        {
            // A null argument leaves the domain unset, so QueryMethods receives null. Any other
            // value is converted immediately, so conversion errors surface in this call rather
            // than in Execute.
            _domspec = argument != null ? DomainConverter.ConvertToDomainSpecifier(this.EC, argument) : null;
            return this;
        }

        public AuthenticationMethodInquiryOperation WithGroup(string argument)
        {
            // The group is stored as given and not validated, so null, empty and whitespace values
            // all reach QueryMethods unchanged.
            _group = argument;
            return this;
        }

        public AuthenticationMethodCollection Execute()
        {
            AuthenticationMethodCollection result;
            try
            {
                result = new AuthenticationMethodCollection();
                // Reading Manager throws ArgumentNullException when no manager was set. The empty
                // finally block lets that exception, or any exception from QueryMethods, pass to
                // the caller.
                result.Methods = Manager.QueryMethods(Domain, _group);
            }
            finally
            {
            }
            return result;
        }
    }
}
