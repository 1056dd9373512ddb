using Security.Serialization;

namespace Security.Interfaces
{
    /// <summary>
    /// Server side of a remoted key store service: it runs a request against the service.
    /// </summary>
    public interface IKeyStoreServiceServerStub
    {
        ServiceResponse Transact(ServiceRequest request);
    }
}
