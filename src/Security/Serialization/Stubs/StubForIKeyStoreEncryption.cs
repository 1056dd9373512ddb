/*
 * Dispatches key wrapping calls on the server. EncryptKey returns two out byte arrays that are
 * appended to the response in order, while DecryptKey takes a key and two byte arrays and returns
 * one value. A method name not listed returns a response with no elements.
 */
using System;
using Common;
using Security.Interfaces.KeyStores;

namespace Security.Serialization.Stubs
{
    public class StubForIKeyStoreEncryption: KeyStoreServiceServerStub
    {
        public StubForIKeyStoreEncryption(IServiceProvider target)
            :base(target)
        {
        }

        public override ServiceResponse Transact(ServiceRequest request)
        {
            var implementation= _target.GetService<IKeyStoreEncryption>();

            ServiceResponse result = this.PrepareResponse(request);

            switch (request.MethodName)
            {
                case "EncryptKey":
                    {
                        Key key0 = request.Get<Key>();
                        Key key1 = request.Get<Key>();
                        byte[] value0;
                        byte[] value1;
                        // value0 and value1 are added in this order, so the caller reads them back
                        // in the same positions.
                        implementation.EncryptKey( key0, key1, out value0, out value1 );
                        result.Set(value0);
                        result.Set(value1);
                        break;
                    }
                case "DecryptKey":
                    {
                        Key key0 = request.Get<Key>();
                        byte[] value0 = request.Get<byte[]>();
                        byte[] value1 = request.Get<byte[]>();
                        // The two byte arrays are passed in the order they were popped, after the
                        // key.
                        var returns = implementation.DecryptKey( key0, value0, value1 );
                        result.Set(returns);
                        break;
                    }
            }

            return result;
        }
    }
}
