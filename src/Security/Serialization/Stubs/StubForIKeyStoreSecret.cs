/*
 * Dispatches shared-secret calls on the server: creating ephemeral or static keys, combining two
 * keys, and deriving a session key. Each case pops arguments in parameter order and sets the
 * IKeyStoreSecret service's return value on the response. A method name not listed returns a
 * response with no elements.
 */
using System;
using Common;
using Security.Interfaces.KeyStores;

namespace Security.Serialization.Stubs
{
    public class StubForIKeyStoreSecret: KeyStoreServiceServerStub
    {
        public StubForIKeyStoreSecret(IServiceProvider target)
            :base(target)
        {
        }

        public override ServiceResponse Transact(ServiceRequest request)
        {
            var implementation= _target.GetService<IKeyStoreSecret>();

            ServiceResponse result = this.PrepareResponse(request);

            switch (request.MethodName)
            {
                case "CreateEphemeral":
                    {
                        // Takes no arguments, so the request's elements are not read.
                        var returns = implementation.CreateEphemeral(   );
                        result.Set(returns);
                        break;
                    }
                case "CreateStatic":
                    {
                        // A string argument; a NULL element on the wire becomes a null string.
                        string value0 = request.Get<string>();
                        var returns = implementation.CreateStatic( value0 );
                        result.Set(returns);
                        break;
                    }
                case "CalculateSecret":
                    {
                        Key key0 = request.Get<Key>();
                        Key key1 = request.Get<Key>();
                        // The two keys are passed in the order they were popped, so swapping them
                        // on the sending side changes the call.
                        var returns = implementation.CalculateSecret( key0, key1 );
                        result.Set(returns);
                        break;
                    }
                case "DeriveSessionKey":
                    {
                        Key key0 = request.Get<Key>();
                        byte[] value0 = request.Get<byte[]>();
                        // The key is read first, then the byte array.
                        var returns = implementation.DeriveSessionKey( key0, value0 );
                        result.Set(returns);
                        break;
                    }
            }

            return result;
        }
    }
}
