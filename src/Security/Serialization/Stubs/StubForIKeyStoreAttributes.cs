/*
 * Dispatches key attribute reads and writes on the server by popping a key and an attribute
 * identifier off the request and calling the IKeyStoreAttributes service. SetKeyAttribute has no
 * result, so its response carries no elements.
 */
using System;
using Common;
using Security.Interfaces.KeyStores;

namespace Security.Serialization.Stubs
{
    public class StubForIKeyStoreAttributes: KeyStoreServiceServerStub
    {
        public StubForIKeyStoreAttributes(IServiceProvider target)
            :base(target)
        {
        }

        public override ServiceResponse Transact(ServiceRequest request)
        {
            var implementation= _target.GetService<IKeyStoreAttributes>();

            ServiceResponse result = this.PrepareResponse(request);

            switch (request.MethodName)
            {
                case "GetKeyAttribute":
                    {
                        Key key = request.Get<Key>();
                        // The attribute arrives as a long and Get converts it with Enum.ToObject.
                        KeyAttribute id = request.Get<KeyAttribute>();
                        var returns = implementation.GetKeyAttribute( key, id );
                        result.Set(returns);
                        break;
                    }
                case "SetKeyAttribute":
                    {
                        Key key = request.Get<Key>();
                        KeyAttribute id = request.Get<KeyAttribute>();
                        byte[] value = request.Get<byte[]>();
                        // No result is set, so the empty response serves only as an
                        // acknowledgement.
                        implementation.SetKeyAttribute( key, id, value );
                        break;
                    }
            }

            return result;
        }
    }
}
