/*
 * Dispatches IDSASigner calls on the server by popping arguments off the request in parameter
 * order and calling the service resolved from the provider. DSASign returns two out values instead
 * of a return value, and both are added to the response. A method name not listed returns a
 * response with no elements.
 */
using System;
using Common;
using Security.Interfaces.KeyStores;

namespace Security.Serialization.Stubs
{
    public class StubForIDSASigner: KeyStoreServiceServerStub
    {
        public StubForIDSASigner(IServiceProvider target)
            :base(target)
        {
        }

        public override ServiceResponse Transact(ServiceRequest request)
        {
            var implementation= _target.GetService<IDSASigner>();

            ServiceResponse result = this.PrepareResponse(request);

            switch (request.MethodName)
            {
                case "DSASign":
                    {
                        byte[] value0 = request.Get<byte[]>();
                        Key key0 = request.Get<Key>();
                        byte[] signature0;
                        byte[] signature1;
                        // The out values are appended in order, so the caller reads signature0
                        // first and signature1 second.
                        implementation.DSASign( value0, key0, out signature0, out signature1 );
                        result.Set(signature0);
                        result.Set(signature1);
                        break;
                    }
                case "DSAVerify":
                    {
                        byte[] value0 = request.Get<byte[]>();
                        Key key0 = request.Get<Key>();
                        byte[] value1 = request.Get<byte[]>();
                        byte[] value2 = request.Get<byte[]>();
                        // Takes data, a key and two byte arrays in that order; its single return
                        // value is the only element of the response.
                        var returns = implementation.DSAVerify( value0, key0, value1, value2 );
                        result.Set(returns);
                        break;
                    }
            }

            return result;
        }
    }
}
