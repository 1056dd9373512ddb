/*
 * Base for client proxies that send calls across an IRemotePrincipalTerminal. A derived class
 * builds a ServiceRequest with CreateRequest, which fills in the interface, the method name and
 * the handle fixed at construction. It then adds the arguments and passes the request to Transact
 * to get the ServiceResponse back.
 */
using Common;
using Security.Interfaces;

namespace Security.Serialization
{
    public abstract class KeyStoreServiceClientProxy
    {
        private readonly IRemotePrincipalTerminal _terminal;
        private readonly string _handle;

        public KeyStoreServiceClientProxy(IRemotePrincipalTerminal terminal, string handle)
        {
            _terminal = terminal;
            _handle = handle;
        }

        protected ServiceRequest CreateRequest(System.Type itf, string methodname)
        {
            ServiceRequest request = new ServiceRequest();
            request.InterfaceType = itf;
            request.MethodName = methodname;
            request.Handle = _handle;
            return request;
        }

        protected ServiceResponse Transact(ServiceRequest request)
        {
            // The cast throws InvalidCastException if the terminal answers with anything other
            // than a ServiceResponse.
            return ((ServiceResponse) _terminal.Transact(request));
        }
    }
}
