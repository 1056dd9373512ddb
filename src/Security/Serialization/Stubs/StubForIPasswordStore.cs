/*
 * Dispatches password activation, verifier and login calls on the server to the IPasswordStore
 * service resolved from the provider. Each case pops arguments in parameter order because Get
 * removes from the front. Results go into the response either as a single return value or as out
 * values appended in declaration order, so the caller's reads must follow that order too. Unlike
 * most stubs here, an unknown method name throws.
 */
using System;
using Common;
using Security.Interfaces.KeyStores;

namespace Security.Serialization.Stubs
{
    public class StubForIPasswordStore: KeyStoreServiceServerStub
    {
        public StubForIPasswordStore(IServiceProvider target)
            :base(target)
        {
        }

        public override ServiceResponse Transact(ServiceRequest request)
        {
            var implementation= _target.GetService<IPasswordStore>();

            ServiceResponse result = this.PrepareResponse(request);

            switch (request.MethodName)
            {
                case "BeginPasswordActivation":
                    {
                        byte[] value0 = request.Get<byte[]>();
                        Key key0 = request.Get<Key>();
                        Key key1 = request.Get<Key>();
                        byte[] value1;
                        byte[] value2;
                        // value1 and value2 are appended in that order, giving a response with
                        // exactly two elements.
                        implementation.BeginPasswordActivation( value0, key0, key1, out value1, out value2 );
                        result.Set(value1);
                        result.Set(value2);
                        break;
                    }
                case "DecryptPasswordActivation":
                    {
                        Key key0 = request.Get<Key>();
                        Key key1 = request.Get<Key>();
                        byte[] value0 = request.Get<byte[]>();
                        byte[] value1 = request.Get<byte[]>();
                        // Two keys followed by two byte arrays, in the order the request carried
                        // them.
                        var returns = implementation.DecryptPasswordActivation( key0, key1, value0, value1 );
                        result.Set(returns);
                        break;
                    }
                case "ContinuePasswordActivation":
                    {
                        byte[] value0 = request.Get<byte[]>();
                        Key key0 = request.Get<Key>();
                        Key key1 = request.Get<Key>();
                        // A string follows the two keys; a NULL element yields a null string.
                        string value1 = request.Get<string>();
                        byte[] value2;
                        // The single out value is the only element of the response.
                        implementation.ContinuePasswordActivation( value0, key0, key1, value1, out value2 );
                        result.Set(value2);
                        break;
                    }
                case "VerifyPasswordActivation":
                    {
                        Key key0 = request.Get<Key>();
                        Key key1 = request.Get<Key>();
                        Key key2 = request.Get<Key>();
                        string value0 = request.Get<string>();
                        byte[] value1 = request.Get<byte[]>();
                        // Reads three keys, then a string, then a byte array; any other
                        // arrangement either fails Get's type checks or swaps arguments.
                        var returns = implementation.VerifyPasswordActivation( key0, key1, key2, value0, value1 );
                        result.Set(returns);
                        break;
                    }
                case "Decrypt":
                    {
                        Key key0 = request.Get<Key>();
                        byte[] value0 = request.Get<byte[]>();
                        byte[] value1 = request.Get<byte[]>();
                        // The key is popped first, then the two byte arrays in order.
                        var returns = implementation.Decrypt( key0, value0, value1 );
                        result.Set(returns);
                        break;
                    }
                case "CreatePasswordVerifier":
                    {
                        byte[] value0 = request.Get<byte[]>();
                        Key key0 = request.Get<Key>();
                        Key key1 = request.Get<Key>();
                        byte[] value1;
                        byte[] value2;
                        // Same shape as BeginPasswordActivation: data and two keys in, two byte
                        // arrays out in order.
                        implementation.CreatePasswordVerifier( value0, key0, key1, out value1, out value2 );
                        result.Set(value1);
                        result.Set(value2);
                        break;
                    }
                case "VerifyPasswordLogin":
                    {
                        Key key0 = request.Get<Key>();
                        Key key1 = request.Get<Key>();
                        byte[] value0 = request.Get<byte[]>();
                        byte[] value1 = request.Get<byte[]>();
                        // Two keys then two byte arrays; the single return value is set on the
                        // response.
                        var returns = implementation.VerifyPasswordLogin( key0, key1, value0, value1 );
                        result.Set(returns);
                        break;
                    }
                case "ComputePasswordVerificationKey":
                    {
                        Key key0 = request.Get<Key>();
                        byte[] value0 = request.Get<byte[]>();
                        // The key is popped before the byte array, matching the parameter order.
                        var returns = implementation.ComputePasswordVerificationKey( key0, value0 );
                        result.Set(returns);
                        break;
                    }
                default:
                    // Names outside the list throw NotSupportedException, which reaches whatever
                    // invoked Transact.
                    throw new NotSupportedException($"E4084-01: stub method {request.MethodName} was not supported.");
            }

            return result;
        }
    }
}
