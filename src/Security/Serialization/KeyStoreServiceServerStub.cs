/*
 * Base for server-side stubs. A derived Transact pops arguments off a ServiceRequest, calls the
 * service it resolves from the IServiceProvider given at construction, and puts results into a
 * response from PrepareResponse. PrepareResponse copies the request's interface type and method
 * name but not its handle.
 */
using System;
using Security.Interfaces;
using Common;

namespace Security.Serialization
{
    public abstract class KeyStoreServiceServerStub: IKeyStoreServiceServerStub
    {
        protected readonly IServiceProvider _target;

        public KeyStoreServiceServerStub(IServiceProvider target)
        {
            _target = target;
        }
        
        public abstract ServiceResponse Transact(ServiceRequest request);

        protected ServiceResponse PrepareResponse(ServiceRequest request)
        {
            ServiceResponse response = new ServiceResponse();
            response.InterfaceType = request.InterfaceType;
            response.MethodName = request.MethodName;
            return response;
        }
    }
}
