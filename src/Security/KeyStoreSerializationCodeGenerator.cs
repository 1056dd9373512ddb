using System;
using Security.Interfaces.Factory;

namespace Security
{
    /// <summary>
    /// Gives the proxy and stub classes generated for each remoted key store interface: a proxy
    /// is named ProxyFor and a stub StubFor followed by the interface's name.
    /// </summary>
    public class KeyStoreSerializationCodeGenerator : IKeyStoreSerializationCodeGenerator
    {
        public Type GetProxy(Type iftype)
        {
            return Find("Security.Serialization.Proxies.ProxyFor", iftype);
        }

        public Type GetStub(Type iftype)
        {
            return Find("Security.Serialization.Stubs.StubFor", iftype);
        }

        static Type Find(string prefix, Type iftype)
        {
            return typeof(KeyStoreSerializationCodeGenerator).Assembly.GetType(prefix + iftype.Name)
                ?? throw new NotSupportedException("E3561-08: no remoting type for interface [" + iftype.Name + "].");
        }
    }
}
