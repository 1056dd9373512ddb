/*
 * Dispatches key loading, storing and flag calls on the server. Each case pops its arguments in
 * parameter order, calls the IKeyStoreLoad service resolved from the provider, and sets any return
 * value on the response. Methods without a result return an empty response. Unlike the other stubs
 * here, an unknown method name throws instead of returning an empty response.
 */
using System;
using Common;
using Security.Interfaces.KeyStores;

namespace Security.Serialization.Stubs
{
    public class StubForIKeyStoreLoad: KeyStoreServiceServerStub
    {
        public StubForIKeyStoreLoad(IServiceProvider target)
            :base(target)
        {
        }

        public override ServiceResponse Transact(ServiceRequest request)
        {
            var implementation= _target.GetService<IKeyStoreLoad>();

            ServiceResponse result = this.PrepareResponse(request);

            switch (request.MethodName)
            {
                case "Open":
                    {
                        byte[] value0 = request.Get<byte[]>();
                        var returns = implementation.Open( value0 );
                        result.Set(returns);
                        break;
                    }
                case "OpenStatic":
                    {
                        // Get<string> needs the element to be a string, or null, which yields a
                        // null string.
                        string value0 = request.Get<string>();
                        var returns = implementation.OpenStatic( value0 );
                        result.Set(returns);
                        break;
                    }
                case "LoadKey":
                    {
                        // Get<object> returns the decoded element as-is, whether it is a string,
                        // long, bool, byte array, key, key info or list.
                        object value0 = request.Get<object>();
                        var returns = implementation.LoadKey( value0 );
                        result.Set(returns);
                        break;
                    }
                case "Import":
                    {
                        Key key0 = request.Get<Key>();
                        var returns = implementation.Import( key0 );
                        result.Set(returns);
                        break;
                    }
                case "Export":
                    {
                        Key key0 = request.Get<Key>();
                        // The second argument is likewise passed through untyped, after the key.
                        object value0 = request.Get<object>();
                        var returns = implementation.Export( key0, value0 );
                        result.Set(returns);
                        break;
                    }
                case "Delete":
                    {
                        Key key0 = request.Get<Key>();
                        implementation.Delete( key0 );
                        // Void call; the response carries no elements.
                        break;
                    }
                case "Save":
                    {
                        Key key0 = request.Get<Key>();
                        string value0 = request.Get<string>();
                        implementation.Save( key0, value0 );
                        break;
                    }
                case "SetExportable":
                    {
                        Key key0 = request.Get<Key>();
                        // Booleans travel under the BOOLEAN tag and decode as bool, so Get takes
                        // its direct cast branch; a NULL element gives false.
                        bool value0 = request.Get<bool>();
                        implementation.SetExportable( key0, value0 );
                        break;
                    }
                case "IsExportable":
                    {
                        Key key0 = request.Get<Key>();
                        var returns = implementation.IsExportable( key0 );
                        result.Set(returns);
                        break;
                    }
                case "IsPersisted":
                    {
                        Key key0 = request.Get<Key>();
                        var returns = implementation.IsPersisted( key0 );
                        result.Set(returns);
                        break;
                    }
                case "HasLabel":
                    {
                        Key key0 = request.Get<Key>();
                        string label = request.Get<string>();
                        // The key is popped before the label, matching the parameter order.
                        var returns = implementation.HasLabel( key0, label );
                        result.Set(returns);
                        break;
                    }
                case "RemoveLabel":
                    {
                        Key key0 = request.Get<Key>();
                        string label = request.Get<string>();
                        implementation.RemoveLabel( key0, label );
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
