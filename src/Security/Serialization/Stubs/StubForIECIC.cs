/*
 * Dispatches IECIC certificate calls on the server. Each case pops arguments off the request in
 * parameter order, calls the service resolved from the provider, and sets the return value, or
 * both out keys, on the response. Argument order matters because Get removes from the front and
 * only checks types. A method name not listed returns a response with no elements.
 */
using System;
using Common;
using Security.Interfaces.KeyStores;

namespace Security.Serialization.Stubs
{
    public class StubForIECIC: KeyStoreServiceServerStub
    {
        public StubForIECIC(IServiceProvider target)
            :base(target)
        {
        }

        public override ServiceResponse Transact(ServiceRequest request)
        {
            var implementation= _target.GetService<IECIC>();

            ServiceResponse result = this.PrepareResponse(request);

            switch (request.MethodName)
            {
                case "LoadCertificate":
                    {
                        Key key0 = request.Get<Key>();
                        byte[] value0 = request.Get<byte[]>();
                        byte[] value1 = request.Get<byte[]>();
                        var returns = implementation.LoadCertificate( key0, value0, value1 );
                        result.Set(returns);
                        break;
                    }
                case "BeginCertificate":
                    {
                        Key key0 = request.Get<Key>();
                        Key privatekey;
                        Key publickey;
                        // Both out keys are appended, private before public, so the caller must
                        // read them in that order.
                        implementation.BeginCertificate( key0, out privatekey, out publickey );
                        result.Set(privatekey);
                        result.Set(publickey);
                        break;
                    }
                case "IssueCertificate":
                    {
                        byte[] value0 = request.Get<byte[]>();
                        Key key0 = request.Get<Key>();
                        Key key1 = request.Get<Key>();
                        // One byte array and then two keys, in the order the request carried them.
                        var returns = implementation.IssueCertificate( value0, key0, key1 );
                        result.Set(returns);
                        break;
                    }
                case "ReceiveCertificate":
                    {
                        byte[] senderdata = request.Get<byte[]>();
                        Key senderkey = request.Get<Key>();
                        byte[] receiverdata = request.Get<byte[]>();
                        // Sender data, sender key and receiver data are popped in this order,
                        // mirroring the parameter list.
                        var returns = implementation.ReceiveCertificate( senderdata, senderkey, receiverdata );
                        result.Set(returns);
                        break;
                    }
                case "AcceptCertificate":
                    {
                        byte[] senderdata = request.Get<byte[]>();
                        Key localkey = request.Get<Key>();
                        // Reads two elements only; extra elements left in the request are ignored.
                        var returns = implementation.AcceptCertificate( senderdata, localkey );
                        result.Set(returns);
                        break;
                    }
                case "VerifySignature":
                    {
                        byte[] containerdata = request.Get<byte[]>();
                        Key key0 = request.Get<Key>();
                        byte[] value0 = request.Get<byte[]>();
                        // The container data is read first, then the key and the value.
                        var returns = implementation.VerifySignature( containerdata, key0, value0 );
                        result.Set(returns);
                        break;
                    }
            }

            return result;
        }
    }
}
