/*
 * Hands out client proxies and server stubs for key-store service interfaces, both produced by an
 * IKeyStoreSerializationCodeGenerator that is fetched from ObjectFactory on first use. Proxy types
 * are cached per interface in a dictionary guarded by a lock. Each entry is a lazily built type,
 * so code generation runs outside the lock and once per interface. Stub types are requested from
 * the generator on every call.
 */
using System;
using System.Collections.Generic;
using Common;
using Security.Interfaces;
using Security.Interfaces.Factory;

namespace Security.Serialization
{
    public static class KeyStoreServiceSerializerFactory
    {
        private static readonly Lazy<IKeyStoreSerializationCodeGenerator> _generator;
        private static readonly GeneratedTypeMap _proxies;
        private static readonly GeneratedTypeMap _stubs;

        static KeyStoreServiceSerializerFactory()
        {
            _generator = new Lazy<IKeyStoreSerializationCodeGenerator>(() => ObjectFactory.GetService<IKeyStoreSerializationCodeGenerator>());
            _proxies = new GeneratedTypeMap();
            _stubs = new GeneratedTypeMap();
        }

        private static IKeyStoreSerializationCodeGenerator Generator
        {
            get { return _generator.Value; }
        }

        public static object CreateProxy(IRemotePrincipalTerminal terminal, string handle, Type iftype)
        {
            LazyType type;

            // The lock covers only the lookup and insertion of the lazy entry, so two threads
            // asking for the same interface share one entry.
            lock(_proxies)
            {
                if(!_proxies.TryGetValue(iftype, out type))
                {
                    type = new LazyType(() => BuildProxy(iftype));
                    _proxies.Add(iftype, type);
                }
            }

            // Evaluated outside the lock. Lazy's default thread-safe mode makes a concurrent
            // caller wait for the first build instead of generating a second type.
            System.Type proxytype = type.Value;
            // The generated type needs a public constructor taking (IRemotePrincipalTerminal,
            // string), matching KeyStoreServiceClientProxy.
            object proxy = System.Activator.CreateInstance(proxytype, terminal, handle);
            return proxy;
        }

        public static Type GetStubType(Type iftype)
        {
            return Generator.GetStub(iftype);
        }

        public static KeyStoreServiceServerStub CreateStub(IServiceProvider sp, Type itf)
        {
#pragma warning disable 618
            // The stub type must have a constructor taking a single IServiceProvider, as
            // KeyStoreServiceServerStub does.
            return (KeyStoreServiceServerStub) Activator.CreateInstance(GetStubType(itf), sp);
#pragma warning restore 618
        }

        private static System.Type BuildProxy(Type iftype)
        {
            return Generator.GetProxy(iftype);
        }

        private class LazyType : Lazy<System.Type>
        {
            public LazyType(Func<System.Type> argument)
                : base(argument)
            {
            }
        }

        private class GeneratedTypeMap : Dictionary<System.Type, LazyType>
        {
        }
    }
}
