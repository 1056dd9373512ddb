/*
 * Serves signing and key-store services for a remote principal by building proxies that send calls
 * over the terminal under the requested name; other service types go to the base handle.
 */
using System;

using Common;
using Common.Tokenization;

using Security;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Serialization;

using QUASADEX.Security.Abstract;

using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;

using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Security.Principals;
using QUASADEX.Security.Remoting;

namespace QUASADEX.Security.Implementation.RemotePrincipal
{
    internal abstract class RemotePrincipalHandle203Services : RemotePrincipalHandle202RemoteOpen
    {
        protected RemotePrincipalHandle203Services(IExecutionTarget et) : base(et)
        {
            // nothing
        }

        public override object GetService(Type type)
        {
            // The signer test comes first, so a type that is both a signer and a key-store service
            // gets the wrapped signer proxy.
            if(typeof(IDSASigner).IsAssignableFrom(type))
            {
                return CreateDSAProxy();
            }
            else if(typeof(IKeyStoreService).IsAssignableFrom(type))
            {
                return KeyStoreServiceSerializerFactory.CreateProxy(Terminal, RequestedName, type);
            }
            else
            {
                return base.GetService(type);
            }
        }

        private Object CreateDSAProxy()
        {
            // The raw signer proxy is wrapped in DSASignerProxy together with this handle.
            var dsa = (IDSASigner)KeyStoreServiceSerializerFactory.CreateProxy(Terminal, RequestedName, typeof(IDSASigner));
            return (new DSASignerProxy(this, dsa));
        }
    }
}
