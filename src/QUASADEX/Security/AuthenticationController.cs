using System;
using Common;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Session;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Operations;
using QUASADEX.Security.Abstract;
using QUASADEX.Security.Operations;
using Communication.Interfaces;
using Security;
using Security.Interfaces.Authentication;

namespace QUASADEX.Security
{
    /// <summary>
    /// Provides an implementation of the <see cref="IAuthenticationController"/> interface
    /// </summary>
    public class AuthenticationController : IAuthenticationController
    {
        private Lazy<IAuthenticationManagerConfiguration> _am;

        protected ISecurityConverter SecurityConverter
        {
            get
            {
                return ObjectFactory.GetService<ISecurityConverter>();
            }
        }

        /// <summary>
        /// Initializes the specified et.
        /// </summary>
        /// <param name="et">The et.</param>
        /// <returns></returns>
        public object Initialize(IExecutionTarget et)
        {
            // The manager is opened on first use, not here. Any Execute method called before
            // Initialize fails because the lazy field is still null.
            _am = new Lazy<IAuthenticationManagerConfiguration>(() => OpenAuthenticationManager(et));

            return null;
        }

        private IAuthenticationManagerConfiguration AM => _am.Value;

        /// <summary>
        /// Executes the authentication method register.
        /// </summary>
        /// <param name="ec">The ec.</param>
        /// <param name="node">The node.</param>
        protected virtual void ExecuteAuthenticationMethodRegister(IExecutionContext ec, AuthenticationMethodRegisterCommand node)
        {
            new AuthenticationMethodRegisterOperation(ec)
                .WithManager(AM)
                .WithDescriptor(node.Descriptor)
                .Execute();
        }

        /// <summary>
        /// Executes the authentication inquiry.
        /// </summary>
        /// <param name="ec">The ec.</param>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        protected virtual AuthenticationMethodCollection ExecuteAuthenticationInquiry(IExecutionContext ec, AuthenticationMethodInquiryCommand node)
        {
            return new AuthenticationMethodInquiryOperation(ec)
                .WithManager(AM)
                .WithDomain(node.Domain)
                .WithGroup(node.Group)
                .Execute();
        }

        /// <summary>
        /// Executes the authentication start.
        /// </summary>
        /// <param name="ec">The ec.</param>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        protected virtual IAuthenticationSession ExecuteAuthenticationStart(IExecutionContext ec, AuthenticationStartCommand node)
        {
            return new AuthenticationStartOperation(ec)
                .WithManager(AM)
                .WithNode(node)
                .Execute();
        }

        /// <summary>
        /// Executes the session authentication.
        /// </summary>
        /// <param name="ec">The ec.</param>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private SessionAuthenticateResult ExecuteSessionAuthenticate(IExecutionContext ec, SessionAuthenticateCommand node)
        {
            return new SessionAuthenticateOperation(ec)
                .WithManager(AM)
                .WithNode(node)
                .Execute();
        }

        /// <summary>
        /// Executes the application authentication manager acquire.
        /// </summary>
        /// <param name="ec">The ec.</param>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private IAuthenticationManager ExecuteAuthenticationManagerAcquire(IExecutionContext ec, AuthenticationManagerAcquireCommand node)
        {
            return AM;
        }

        /// <summary>
        /// Executes the authentication manager map.
        /// </summary>
        /// <param name="ec">The ec.</param>
        /// <param name="node">The node.</param>
        protected virtual void ExecuteAuthenticationManagerMap(IExecutionContext ec, AuthenticationManagerCredentialCommand node)
        {
            new AuthenticationManagerCredentialOperation(ec)
                .WithManager(AM)
                .WithNode(node)
                .Execute();
        }

        /// <summary>
        /// Opens the authentication manager.
        /// </summary>
        /// <param name="et">The et.</param>
        /// <returns></returns>
        private IAuthenticationManagerConfiguration OpenAuthenticationManager(IExecutionTarget et)
        {
            var root = et.GetRootTarget();

            // the system object resides at the root level

            if (root == et)
            {
                return new AuthenticationManager(et);
            }
            else
            {
                // This cast assumes the root's manager also implements the configuration
                // interface.
                return (IAuthenticationManagerConfiguration)root.GetAuthenticationManager();
            }
        }
    }
}
