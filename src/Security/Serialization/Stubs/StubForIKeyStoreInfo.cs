/*
 * Dispatches key lookup calls on the server by popping any arguments from the request, calling the
 * IKeyStoreInfo service resolved from the provider, and setting its return value on the response.
 * A method name not listed returns a response with no elements.
 */
using System;
using Common;
using Security.Interfaces.KeyStores;

namespace Security.Serialization.Stubs
{
    public class StubForIKeyStoreInfo: KeyStoreServiceServerStub
    {
        public StubForIKeyStoreInfo(IServiceProvider target)
            :base(target)
        {
        }

        public override ServiceResponse Transact(ServiceRequest request)
        {
            var implementation= _target.GetService<IKeyStoreInfo>();

            ServiceResponse result = this.PrepareResponse(request);

            switch (request.MethodName)
            {
                case "GetKeyInfos":
                    {
                        // Takes no arguments; the returned collection is encoded as a SET_OF only
                        // if it is an IEnumerable of reference types.
                        var returns = implementation.GetKeyInfos(   );
                        result.Set(returns);
                        break;
                    }
                case "GetKeyInfo":
                    {
                        Key key0 = request.Get<Key>();
                        var returns = implementation.GetKeyInfo( key0 );
                        result.Set(returns);
                        break;
                    }
                case "GetKeysWithAttribute":
                    {
                        // The attribute arrives as a long and Get converts it to KeyAttribute with
                        // Enum.ToObject.
                        KeyAttribute m = request.Get<KeyAttribute>();
                        var returns = implementation.GetKeysWithAttribute( m );
                        result.Set(returns);
                        break;
                    }
            }

            return result;
        }
    }
}
