using System;

namespace Security.Interfaces.Factory
{
    /// <summary>
    /// Gives the client proxy and the server stub type that remote an interface of a key store
    /// service.
    /// </summary>
    public interface IKeyStoreSerializationCodeGenerator
    {
        Type GetProxy(Type iftype);
        Type GetStub(Type iftype);
    }
}
