/*
 * Routes key-store commands to operation objects and owns one KeyStoreSupervisor per execution
 * target. Initialize only stores a lazy factory, so the supervisor is built the first time an
 * open, connect or remote-open operation needs it. Shutdown disposes it only if it was built. Each
 * Execute method configures a new operation through chained With calls, copying fields from the
 * command, and returns that operation's result.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Remoting;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Configuration.CommandTypeSets;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Operations;
using QUASADEX.Security.Operations;
using Common;
using Common.Logging;
using Security;
using Security.Interfaces;
using Security.Interfaces.Certificates;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Principals;
using QUASADEX.Converter;
using Encoding = System.Text.Encoding;
using Convert = System.Convert;

namespace QUASADEX.Security
{
    internal class KeyStoreController : IKeyStoreController
    {
        /// <summary>
        /// Set by Initialize, which must run before Shutdown or any command that reads KSS; until
        /// then it is null.
        /// </summary>
        private Lazy<KeyStoreSupervisor> _state;

        protected ISecurityConverter SecurityConverter
        {
            get
            {
                return ObjectFactory.GetService<ISecurityConverter>();
            }
        }

        #region IExecutionController Members

        public object Initialize(IExecutionTarget et)
        {
            // Lazy<T> built with only a factory is thread-safe by default, so concurrent first
            // uses create a single supervisor.
            _state = new Lazy<KeyStoreSupervisor>(() => new KeyStoreSupervisor(et));
            return null;
        }

        public void Shutdown()
        {
            // Avoids building a supervisor just to dispose it when no command ever needed one.
            if (_state.IsValueCreated)
            {
                _state.Value.Dispose();
            }
        }

        /// <summary>
        /// Returns the types listed by KeyStoreCommandTypeSet, which are the commands this
        /// controller handles.
        /// </summary>
        public IEnumerable<Type> GetCommands()
        {
            return new KeyStoreCommandTypeSet().GetTypes();
        }

        #endregion

        /// <summary>
        /// The first read creates the supervisor for the target passed to Initialize.
        /// </summary>
        private KeyStoreSupervisor KSS => _state.Value;

        protected IKeyStoreHandle ExecuteOpenKeyStore(IExecutionContext ec, KeyStoreOpenCommand node)
        {
            // The local key-store operations that receive the supervisor are open and connect; the
            // others here run without it.
            return new KeyStoreOpenOperation(ec, null)
                .WithSupervisor(KSS)
                .WithQualifier(node.Qualifier)
                .WithLocation(node.Location)
                .WithName(node.Name)
                .Execute();
        }

        protected IKeyStoreContainerHandle ExecuteKeyStoreConnect(IExecutionContext ec, KeyStoreConnectCommand node)
        {
            return new KeyStoreConnectOperation(ec, null)
                .WithSupervisor(KSS)
                .WithContainerIdentifier(node.ContainerIdentifier)
                .WithActor(node.Actor)
                .WithLocation(node.Location)
                .WithLabel(node.Label)
                .Execute();
        }


        protected IPrincipalHandle ExecuteCreateSelfSignedCertificate(IExecutionContext ec, KeyStoreCreateSelfSignedCertificateCommand node)
        {
            return new KeyStoreCreateSelfSignedCertificateOperation(ec, null).WithNode(node).Execute();
        }

        protected object ExecuteKeyStoreKeyList(IExecutionContext ec, KeyStoreListCommand node)
        {
            return new KeyStoreListOperation(ec, null).WithNode(node).Execute();
        }

        protected KeyStoreDriverInfoCollection ExecuteDriverList(IExecutionContext ec, KeyStoreDriverListCommand node)
        {
            return new KeyStoreDriverListOperation(ec, null).Execute();
        }

        protected ISecurityPrincipal ExecuteKeyStoreCertificateAcquire(IExecutionContext ec, KeyStoreCertificateAcquireCommand node)
        {
            // The locator's collection and name are passed separately, together with both caller
            // and host identities.
            return new KeyStoreCertificateAcquireOperation(ec, null)
                .WithCollection(node.Locator.Collection)
                .WithName(node.Locator.Name)
                .WithCallerIdentity(node.CallerIdentity)
                .WithHostingIdentity(node.HostIdentity)
                .Execute();
        }

        protected object ExecuteRemoteKeyStoreOpen(IExecutionContext ec, RemoteKeyStoreOpenCommand node)
        {
            // Only the remote open receives the supervisor; transact and close are given just the
            // command.
            return new RemoteKeyStoreOpenOperation(ec, null).WithSupervisor(KSS).WithNode(node).Execute();
        }

        protected object ExecuteRemoteKeyStoreTransact(IExecutionContext ec, RemoteKeyStoreTransactCommand node)
        {
            return new RemoteKeyStoreTransactOperation(ec, null).WithNode(node).Execute();
        }

        protected void ExecuteRemoteKeyStoreClose(IExecutionContext ec, RemoteKeyStoreCloseCommand node)
        {
            new RemoteKeyStoreCloseOperation(ec, null).WithNode(node).Execute();
        }
    }
}
