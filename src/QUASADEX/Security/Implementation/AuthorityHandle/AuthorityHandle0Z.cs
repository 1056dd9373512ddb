/*
 * Supplies the converters used on the issuing path and an entry point for recording public
 * endpoints. The network converter is resolved from ObjectFactory once, on first use, while the
 * identity converter is fetched again on every access. AddPublicEndPoint queues a
 * PublicEndPointEvent, blocks until the handler has stored the endpoint, and uses ValidateSuccess
 * to surface any failure.
 */
namespace QUASADEX.Security.Implementation.AuthorityHandle
{
    using System;
    using Common;
    using QUASADEX.Exceptions;
    using QUASADEX.Interfaces;
    using QUASADEX.Interfaces.Converter;
    using QUASADEX.Commands;
    using QUASADEX.Commands.Security;
    using QUASADEX.Handles;
    using Security.Implementation;
    using global::Security.Interfaces;
    using global::Security.Interfaces.Certificates;
    using global::Security.ECIC.Elements;
    using global::Security.ECIC;
    using QUASADEX.Commands.Network;
    using QUASADEX.Commands.Security.Report;
    using Security;

    /// <summary>
    /// Defines an authority that supports the adding of a proxy name.
    /// </summary>
    internal abstract class AuthorityHandle0Z :
      AuthorityHandle09Subscriber
    {
        protected AuthorityHandle0Z(
            IExecutionTarget et
            )
          : base(et)
        {
            // Lazy defers the ObjectFactory lookup until NetworkConverter is first read, for
            // example while endpoint constraints are populated.
            _networkconverter = new Lazy<INetworkConverter>(() => ObjectFactory.GetService<INetworkConverter>());
        }
        private readonly Lazy<INetworkConverter> _networkconverter;
        protected override INetworkConverter NetworkConverter => _networkconverter.Value;
        protected override QUASADEX.Interfaces.Converter.IIdentityConverter IdentityConverter => ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IIdentityConverter>();

        public void AddPublicEndPoint(NetworkEndPointDescriptor ep)
        {
            // Blocks the caller until ProcessPublicEndPoint completes the event; the endpoint is
            // then included in certificates issued afterwards.
            QueueEvent(new PublicEndPointEvent(ep)).Wait().ValidateSuccess();
        }
    }
}
