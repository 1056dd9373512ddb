/*
 * Accepts a publisher request that arrives as serialized bytes. It deserializes a
 * PublisherRequest, finds the publisher service on the dispatcher, awaits its Accept and
 * serializes the PublisherResponse back to bytes. A failure in any of those three steps is turned
 * into an error response, so the caller gets a serialized answer instead of that exception.
 */
using System;
using System.Threading.Tasks;

using Common;
using Common.Logging;

using DRATAVEL.Serialization;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Publisher;
using DRATAVEL.Data;

namespace DRATAVEL.Network.Services
{
    /* --------------------------------------------------------------------- */
    internal static class CUBEPublisherFunction
    {
        /* ----------------------------------------------------------------- */
        //
        // AcceptPublisherRequest
        //
        /* ----------------------------------------------------------------- */
        public static async Task<byte[]> AcceptPublisherRequest(IFunctionCallContext fcc, byte[] content)
        {
            var serializer = DRATAVELFactory.GetSerializer();
            PublisherRequest request;
            PublisherResponse response;
            ICUBE4981PublisherService publisher;
            try
            {
                request = serializer.DeserializeFromBuffer<PublisherRequest>(content);
                publisher = GetPublisherService(fcc);
                response = await publisher.Accept(fcc, request);
            }
            catch (Exception error)
            {
                // This catch covers the NotSupportedException from GetPublisherService as well as
                // deserialize and Accept failures. The caller gets Disposition "error" with the
                // summary text, and a warning is logged with the exception data.
                error = error.PruneToSignificant();
                response = new PublisherResponse();
                response.Disposition = "error";
                response.ErrorMessage = error.ToSummaryString();
                Log.Create(LogSeverity.Warning).WithHeader("E4981-16: CUBE publisher accept error: " + error.Message).WithExceptionData(error).Submit();
            }

            var result = serializer.SerializeToArray(response);
            return result;
        }

        private static ICUBE4981PublisherService GetPublisherService(IFunctionCallContext fcc)
        {
            var publisher = fcc.Dispatcher.Publisher;
            // A dispatcher without a publisher throws rather than returning null, and
            // AcceptPublisherRequest reports that as an error response.
            if (publisher != null) return publisher;
            else throw new NotSupportedException("E4981-17: CUBE publisher service was not supported.");
        }
    }
}
