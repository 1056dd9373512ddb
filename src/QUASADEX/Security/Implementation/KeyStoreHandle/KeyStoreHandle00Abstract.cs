/*
 * Declares the abstract key-store handle: a Handle bound to an execution target that also
 * implements IKeyStoreHandle. It leaves the provider, locator, implementation type, URI,
 * certificates and service lookup to concrete classes. KeyStoreHandle0Z is the closing abstract
 * layer and only passes the execution target to the base.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using QUASADEX.Commands.Security;
using QUASADEX.Handles;
using QUASADEX.Interfaces;

using Security;

namespace                   QUASADEX.Security.Implementation.KeyStoreHandle
{
    [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Reviewed")]
    internal abstract class     KeyStoreHandle00Abstract: Handle, IKeyStoreHandle
    {
        /// <summary>
        /// The execution target is passed straight to the Handle base; this layer keeps no state of
        /// its own.
        /// </summary>
        public KeyStoreHandle00Abstract(IExecutionTarget et): base(et)
        {
        }

        public                              abstract IKeyStoreProvider
            Store { get; }
        public                              abstract KeyStoreLocator
            Locator { get; }
        public                              abstract Type
            Implementation { get; }

#pragma warning disable CS1591 // in accordance with IKeyStore transition
        public                              abstract string
            URI { get; }
        public                              abstract ICertificate[]
            GetCertificates();
#pragma warning restore CS1591

#pragma warning disable CS1591
        public abstract object          GetService(Type serviceType);
#pragma warning restore CS1591
    }

    [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Reviewed")]
#pragma warning disable CS1591 // in accordance with IKeyStore transition
    internal abstract class     KeyStoreHandle0Z: KeyStoreHandle00Abstract
    {
        /// <summary>
        /// Adds no members; it only forwards the execution target.
        /// </summary>
        public KeyStoreHandle0Z(IExecutionTarget et) : base(et)
        {
        }
    }
#pragma warning restore CS1591
}
