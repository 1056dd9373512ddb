/*
 * Registers an authentication method with an authentication manager configuration after turning a
 * raw descriptor into a validated one. WithDescriptor keeps the raw input in _argument.
 * ValidateAuthenticationDescriptor builds a new descriptor from it once and caches it in
 * _descriptor, converting the domain, service identity, parameters and locators through the
 * execution context. Execute validates first and then passes the cached descriptor to
 * RegisterMethod, so validation errors surface before the manager is read.
 */
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security.Abstract;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using Common;
using System;
using System.Linq;

namespace QUASADEX.Security.Operations
{
    internal class AuthenticationMethodRegisterOperation : StandardOperation
    {
        private AuthenticationMethodDescriptor _argument;
        /// <summary>
        /// _descriptor caches the converted result, so the conversions run once per operation. If
        /// validation throws, the field stays null and the next read converts again.
        /// </summary>
        private AuthenticationMethodDescriptor _descriptor;
        private IAuthenticationManagerConfiguration _manager;
        private IPrincipalHandle _serviceidentity;

        protected IAuthenticationManagerConfiguration Manager
        {
            get
            {
                return _manager ?? throw new ArgumentNullException();
            }
        }

        protected AuthenticationMethodDescriptor Descriptor
        {
            get
            {
                // Every read goes through validation, which returns the cached descriptor after
                // its first success.
                return ValidateAuthenticationDescriptor();
            }
        }

        public AuthenticationMethodRegisterOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {
            return;
        }

        public AuthenticationMethodRegisterOperation WithManager(IAuthenticationManagerConfiguration manager)
        {
            _manager = manager;
            return this;
        }

        public AuthenticationMethodRegisterOperation WithDescriptor(AuthenticationMethodDescriptor argument)
        {
            _argument = argument;
            return this;
        }

        public void Execute()
        {
            try
            {
                // Runs validation before Manager is read. Missing-specifier and group errors
                // therefore appear even when no manager was set.
                ValidateAuthenticationDescriptor();
                Manager.RegisterMethod(Descriptor);
            }
            finally
            {
            }
            return;
        }

        private AuthenticationMethodDescriptor ValidateAuthenticationDescriptor()
        {
            if (_descriptor == null)
            {
                // Initializers run in the order written, so a null MethodSpecifier throws E2162-28
                // before any conversion starts. WithDescriptor must have run first, because
                // _argument is dereferenced. Locators are materialized with ToList, so the locator
                // evaluation runs here and not later.
                var descriptor = new AuthenticationMethodDescriptor()
                {
                    MethodSpecifier = _argument.MethodSpecifier ?? throw new ArgumentException("E2162-28: missing authentication method specifier."),
                    ServiceIdentity = ValidateServiceIdentity(),
                    Domain = _argument.Domain != null ? DomainConverter.ConvertToDomainSpecifier(this.EC, _argument.Domain) : null,
                    Group = ValidateGroupIdentifier(_argument.Group),
                    Parameters = (QUASADEX.Language.Syntax.NameValueDictionarySyntax)ExpressionConverter.Evaluate(this.EC, _argument.Parameters),
                    Locators = NetworkConverter.EvaluateLocators(this.EC, _argument.Locators).ToList(),
                };
                _descriptor = descriptor;
            }
            return _descriptor;
        }

        private string ValidateGroupIdentifier(string argument)
        {
            // Blank input becomes null and skips the identifier check. For example, "  " yields a
            // null group, while a non-blank value that fails ValidateIdentifier throws E2162-33.
            argument = string.IsNullOrWhiteSpace(argument) ? null : argument;
            if (argument != null && !Common.NameValidation.ValidateIdentifier(argument)) throw new ArgumentException("E2162-33: group must be an identifier.");
            return argument;
        }

        private IPrincipalHandle ValidateServiceIdentity()
        {
            // A null ServiceIdentity in the argument leaves the handle null, so the descriptor
            // carries no service identity. A non-null identity is converted once and kept in
            // _serviceidentity.
            if (_serviceidentity == null && _argument.ServiceIdentity != null)
            {
                _serviceidentity = SecurityConverter.ConvertToPrincipalHandle(this.EC, _argument.ServiceIdentity ?? throw new ArgumentException("E2162-79: missing service identity."));
            }
            return _serviceidentity;
        }
    }
}
