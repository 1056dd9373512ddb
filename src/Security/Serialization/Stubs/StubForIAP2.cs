/*
 * Dispatches IAP2 calls on the server. Transact resolves IAP2 from the provider, pops the
 * arguments out of the request in the order they were added, calls the method named in the
 * request, and puts its single return value into the response. The Get calls must stay in
 * parameter order because Get removes from the front; two Key arguments swapped would still pass
 * the type checks. A method name not listed falls out of the switch and returns a response with no
 * elements.
 */
using System;
using Common;
using Security.Interfaces.KeyStores;

namespace Security.Serialization.Stubs
{
    public class StubForIAP2: KeyStoreServiceServerStub
    {
        public StubForIAP2(IServiceProvider target)
            :base(target)
        {
        }

        public override ServiceResponse Transact(ServiceRequest request)
        {
            // Resolved before the method name is checked, so even an unlisted name causes the
            // lookup.
            var implementation= _target.GetService<IAP2>();

            ServiceResponse result = this.PrepareResponse(request);

            switch (request.MethodName)
            {
                case "CreateChallenge":
                    {
                        Key key0 = request.Get<Key>();
                        Key key1 = request.Get<Key>();
                        // A NULL element on the wire arrives here as a null array through Get's
                        // null branch.
                        byte[] value0 = request.Get<byte[]>();
                        Key key2 = request.Get<Key>();
                        var returns = implementation.CreateChallenge( key0, key1, value0, key2 );
                        // The return value must be a type SerializeElement supports, or encoding
                        // the response throws.
                        result.Set(returns);
                        break;
                    }
                case "VerifyChallenge":
                    {
                        Key key0 = request.Get<Key>();
                        Key key1 = request.Get<Key>();
                        Key key2 = request.Get<Key>();
                        byte[] value0 = request.Get<byte[]>();
                        byte[] value1 = request.Get<byte[]>();
                        // The arguments reach the implementation as three keys followed by two
                        // byte arrays, matching the order they were read.
                        var returns = implementation.VerifyChallenge( key0, key1, key2, value0, value1 );
                        result.Set(returns);
                        break;
                    }
                case "CreateResponse":
                    {
                        Key key0 = request.Get<Key>();
                        Key key1 = request.Get<Key>();
                        Key key2 = request.Get<Key>();
                        byte[] value0 = request.Get<byte[]>();
                        byte[] value1 = request.Get<byte[]>();
                        var returns = implementation.CreateResponse( key0, key1, key2, value0, value1 );
                        result.Set(returns);
                        break;
                    }
                case "VerifyResponse":
                    {
                        Key key0 = request.Get<Key>();
                        Key key1 = request.Get<Key>();
                        Key key2 = request.Get<Key>();
                        byte[] value0 = request.Get<byte[]>();
                        byte[] value1 = request.Get<byte[]>();
                        byte[] value2 = request.Get<byte[]>();
                        // Reads three keys then three byte arrays; the request must carry exactly
                        // that sequence of six elements.
                        var returns = implementation.VerifyResponse( key0, key1, key2, value0, value1, value2 );
                        result.Set(returns);
                        break;
                    }
            }

            return result;
        }
    }
}
