/*
 * Serves relayed storage requests. ProcessRequest reads a command from the relay message body,
 * sends PUT or GET to the CUBE function driver, and returns a response message at once, addressed
 * back to the sender. Background work fills in the response body later. GET runs on a started task
 * that fetches a stream, writes a result header, then copies the content bytes after it. PUT hands
 * the rest of the request stream to the driver as content, and a continuation writes a result with
 * a locator naming this service. A driver failure becomes a nonzero Status and ErrorMessage in the
 * result, while an unsupported command throws to the caller.
 */
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Storage.Abstract;
using BRIVOTEC.Storage.Data;
using BRIVOTEC.Storage.Serialization;
using DRATAVEL.Data;
using Common.Stateful;
using Common;
using System;
using System.Linq;
using System.Threading.Tasks;
using BRIVOTEC.Diagnostics;

namespace BRIVOTEC.Storage
{
    internal class FENRIVIKStorageService : StatefulObject, IStorageService
    {
        public NetworkAddress Address { get; }

        public FENRIVIKStorageService(NetworkAddress address)
        {
            // A null address is refused here, because ToString and every PUT locator depend on it.
            Address = address ?? throw new ArgumentNullException(nameof(address));
        }

        /// <summary>
        /// Gates both TraceIO overloads, so wire-level logging costs nothing when the flag is off.
        /// </summary>
        bool ShowIO => ClassTrace.IsTraceEnabled(typeof(FENRIVIKStorageServiceIOTraceFlag));

        /// <summary>
        /// Gates only the success trace in Continue_PUT.
        /// </summary>
        bool Verbose => ClassTrace.IsTraceEnabled(typeof(FENRIVIKStorageServiceVerboseTraceFlag));

        public override string ToString() => $"Storage({Address.ToPrintableString()})";

        void TraceIO(string action, StorageCommand command, object parameters)
        {
            if (ShowIO)
            {
                Trace(true, LogSeverity.Verbose, $"M4769-03: CUBE storage {action} ====> {command.ContentKey.To20String()} {command.ContentLength} bytes:", parameters.ToDebugString());
            }
        }

        void TraceIO(string action, StorageActionResult result, Exception error)
        {
            if (ShowIO)
            {
                // A failed PUT never sets the result's ContentKey, hence the null-conditional, and
                // any error raises the severity to Error.
                Trace(true, (error == null) ? LogSeverity.Verbose : LogSeverity.Error, $"M4769-03: CUBE storage {action} <==== {result.ContentKey?.To20String()}", result.ToDebugString(), error);
            }
        }

        /// <summary>
        /// Process storage request according to message type.
        /// </summary>
        public Message ProcessRequest(DRATAVEL.Network.Abstract.IFunctionCallContext fcc, Message message)
        {
            // Precondition: only requests reach this method, since the response built later swaps
            // their sender and recipient.
            DebugVerifier.Assert(message.IsRequest, null);

            Message result;

            if (message is RelayMessage rm)
            {
                RelayStream input = rm.Body;

                // The command is read from the start of the body. For PUT the same stream, now
                // past the command, then becomes the content to store.
                var command = CommandSerializer.DeserializeCommand(input);

                switch (command)
                {
                    case PutRelayParameters put:
                        result = PUT_Start(fcc, rm, input, put);
                        break;

                    case GetRelayParameters get:
                        result = GET_Start(fcc, rm, get, input);
                        break;

                    default:
                        // Unknown commands and non-relay messages throw to the caller instead of
                        // producing an error result.
                        throw new NotSupportedException($"E4078-03: storage command [{command}] was not supported.");
                }
            }
            else
            {
                throw new NotSupportedException($"E4751-05: storage message [{message}] was not accepted.");
            }

            return result;
        }

        RelayMessage GET_Start(DRATAVEL.Network.Abstract.IFunctionCallContext fcc, RelayMessage request, GetRelayParameters get, RelayStream input)
        {
            // Only the content key is taken from the GET command, and its length and retention are
            // not used.
            var getrequest = new DRATAVEL.Data.GetRequest();
            getrequest.Parameters = new DRATAVEL.Data.GetParameters();
            getrequest.Parameters.ContentKey =  get.ContentKey;

            TraceIO("GET", get, getrequest);

            RelayMessage response = PrepareResponse(request);

            // The response is returned while this task is still writing its body, so the caller
            // gets the message before its content.
            Task.Factory.StartNew(() => GET_Work(fcc, response, getrequest));

            return response;
        }

        /// <summary>
        /// An async void method, so nothing observes it through a task: an error while writing or
        /// copying (the requester gone) is caught and logged here, and the response still ends.
        /// </summary>
        async void GET_Work(DRATAVEL.Network.Abstract.IFunctionCallContext fcc, RelayMessage response, GetRequest getrequest)
        {
            System.IO.Stream content = null;

            Exception error = null;

            // success until proven otherwise
            GetRelayResult result = new GetRelayResult();
            // The key is set before the fetch, so even a failed result tells the requester which
            // content it was about.
            result.ContentKey = getrequest.Parameters.ContentKey;

            try
            {
                content = DRATAVEL.Network.CUBEFunctionDriver.Get(fcc, getrequest);

                result.BytesReceived = content.Length;
            }
            catch (Exception x)
            {
                error = x.PruneToSignificant();
                Warning(true, $"W4753-15: CUBE storage GET error: {error.Message}", error);
                result.ErrorMessage = error.Message;
                // Status 5 marks a failed GET, while a successful result keeps the default of 0.
                // The result is still written below with no content.
                result.Status = 5;
            }


            try
            {
                // The result header goes first and the raw content bytes follow on the same body,
                // so a reader parses the result and then takes BytesReceived bytes.
                CommandSerializer.SerializeResult(response.Body, result);

                if (content != null)
                {
                    using (content)
                    {
                        await content.CopyToAsync(response.Body);
                    }
                }
            }
            catch (Exception x)
            {
                // Disposes the stream if the header write failed before the using block took it
                // over.
                content?.Dispose();
                error = x.PruneToSignificant();
                Warning(true, $"W4753-15: CUBE storage GET error: {error.Message}", error);
            }

            // Traced after both stages, so error holds the latest failure, whether from the fetch
            // or from the write.
            TraceIO("GET", result, error);

            // Flushed in every case, so the requester always gets whatever was written.
            response.Body.Flush();
        }

        RelayMessage PUT_Start(DRATAVEL.Network.Abstract.IFunctionCallContext fcc, RelayMessage request, RelayStream input, PutRelayParameters put)
        {
            var parameters = new PutParameters();
            parameters.ContentKey = put.ContentKey;
            parameters.ContentLength = put.ContentLength;
            // Key, length and retention all pass through to the store unchanged.
            parameters.Retention = put.Retention;

            TraceIO("PUT", put, parameters);

            RelayMessage response = PrepareResponse(request);

            var putRequest = new PutRequest();
            // The request's own body stream is the content, and the driver reads it after
            // PUT_Start has already returned.
            putRequest.Content = input;
            putRequest.Parameters = parameters;
            // ContinueWith runs whether the put succeeds, faults or is cancelled, so Continue_PUT
            // always writes a result.
            DRATAVEL.Network.CUBEFunctionDriver.Put(fcc, putRequest).ContinueWith(t => Continue_PUT(t, response, put));

            return response;
        }

        void Continue_PUT(Task<PutResponse> task, RelayMessage response, PutRelayParameters put)
        {
            Exception error = null;

            PutResponse completion;

            PutRelayResult result = new PutRelayResult();

            try
            {
                // A faulted task exposes its AggregateException here. A cancelled task leaves this
                // null, but task.Result below then throws and the catch handles it.
                error = task.Exception;

                if (error != null)
                {
                    error = error.PruneToSignificant();

                    // Thrown into the catch below, so both failure paths build the error result in
                    // one place.
                    throw new ApplicationException("E4751-06: CUBE function PUT failed.", error);
                }

                completion = task.Result;

                // Key and length come from the driver's response, not the command, so the reply
                // reports what the store actually accepted.
                result.ContentKey = completion.ContentKey;
                result.BytesReceived = completion.ContentLength;

                IContentLocator[] locators = new[] 
                {                   
                    new StorageContentLocator()
                    {
                        Location = Address
                    }
                };

                // On success the reply carries exactly one locator, this service's own address.
                result.Locators = locators.Cast<IContentLocator>().ToList();

                Trace(Verbose, $"M5248-05: CUBE storage PUT {result.ContentKey.To20String()} accepted {result.BytesReceived} content-bytes.", put.ToDebugString(), result.ToDebugString());
            }
            catch (System.Exception x)
            {
                error = x.PruneToSignificant();

                result.ErrorMessage = error.ToSummaryString();

                // Status 1 marks a failed PUT, which differs from the GET failure code of 5.
                result.Status = 1;
            }

            TraceIO("PUT", result, error);

            var serializer = new StorageCommandSerializer();

            // The result is written whether the put succeeded or not, so the requester always gets
            // a reply body.
            serializer.SerializeResult(response.Body, result);
            
            response.Body.Flush();
        }

        RelayMessage PrepareResponse(RelayMessage request)
        {
            var result = new RelayMessage(null);

            // Swapping sender and recipient routes the reply back to the requester, and the
            // request timestamp lets it be matched to its request.
            result.Recipient = request.Sender;
            result.Sender = request.Recipient;

            result.RequestTimestamp = request.Timestamp;

            return result;
        }

        static readonly StorageCommandSerializer CommandSerializer = new StorageCommandSerializer();
    }
}
