using System;
using Security.Interfaces;
using Security.Serialization;

namespace Security.ECAP {
    /// <summary>
    /// Makes the ECAP terminals of each role; their messages pass as BER octets.
    /// </summary>
    public class ECAProtocolFactory : IECAProtocolFactory {
        public ISecurityProtocolTerminal CreateServer(IServiceProvider principal) {
            return Wrap(new ECAProtocolServer(principal));
        }

        public ISecurityProtocolTerminal CreateClient(IServiceProvider principal, long protectionselector = 0) {
            return Wrap(new ECAProtocolClient(principal, protectionselector));
        }

        public ISecurityProtocolTerminal CreateAnonymous(IServiceProvider principal) {
            return Wrap(new ECAProtocolAnonymous(principal));
        }

        public ISecurityProtocolTerminal CreateAuthority(IServiceProvider principal) {
            return Wrap(new ECAProtocolAuthority(principal));
        }

        static ISecurityProtocolTerminal Wrap(ISecurityProtocolTerminal terminal) {
            return new SerializationWrapper(terminal, new ECAPMessageBERSerializer());
        }
    }
}
