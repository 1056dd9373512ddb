/*
 * Routes a decoded CUBE request object to the matching CUBEFunctionDriver call by its runtime type
 * and returns the driver's result as object. Put and get requests are refused here, with an error
 * naming the method to use, because they go through DispatchPut, which awaits the driver's
 * asynchronous put, and DispatchGet, which wraps the driver's get result into a GetResponse.
 */
namespace DRATAVEL.Network
{
    using Abstract;
    using System.Threading.Tasks;
    using DRATAVEL.Data;

    public static class CUBERequestDispatcher
    {
        public static object Dispatch(IFunctionCallContext FCC, object request)
        {
            // Patterns are tested by type in order; a null request or a request of any other type
            // matches no case and falls through to the NotSupportedException below.
            switch (request)
            {
                case AttachRequest attach:
                    return CUBEFunctionDriver.Attach(FCC, attach);

                case QueryRequest query:
                    return CUBEFunctionDriver.Query(FCC, query);

                case ManifestRequest manifest:
                    return CUBEFunctionDriver.Manifest(FCC, manifest);

                case PutRequest _:
                    throw new System.InvalidOperationException("E5163-09: use [DispatchPut].");

                case GetRequest _:
                    throw new System.InvalidOperationException("E5163-10: use [DispatchGet].");

                case HeadRequest head:
                    return CUBEFunctionDriver.Head(FCC, head);

                case RetentionRequest retention:
                    return CUBEFunctionDriver.Retain(FCC, retention);

                case StatusRequest status:
                    return CUBEFunctionDriver.Status(FCC, status);

                case SubscribeRequest subscribe:
                    return CUBEFunctionDriver.Subscribe(FCC, subscribe);
            }

            throw new System.NotSupportedException("E4551-10: CUBE request [" + request + "] was not supported.");
        }

        public static async Task<PutResponse> DispatchPut(IFunctionCallContext FCC, PutRequest put)
            => await CUBEFunctionDriver.Put(FCC, put);

        public static GetResponse DispatchGet(IFunctionCallContext FCC, GetRequest get)
            => new GetResponse() { Content = CUBEFunctionDriver.Get(FCC, get) };
    }
}
