using System;

using Common;
using Common.Statistics;

using DRATAVEL.Security;
using DRATAVEL.Serialization;

using Serialization.S4450;

namespace DRATAVEL.Network.Abstract
{
    // This class provides common behavior patterns for DRATAVEL Web Tasks.

    internal abstract class WebCubeTask<Q, R> : WebTask
    {
        /// <summary>
        /// Lazy so the input stream is read at most once and only when the request is first needed.
        /// </summary>
        private readonly Lazy<Q> _request;
        private PerformanceEvent _perfevent;

        // *****************************************************************************
        // ***     Protected                                                         ***
        // *****************************************************************************
        #region Protected

        // Get a serializer instance.

        protected ICUBEBinarySerializer Serializer => DRATAVELFactory.GetSerializer();

        // Deserialize the request from the binary input stream.

        protected Q APIRequest => _request.Value;
        protected R APIResult { get; set; }

        #endregion

        // *****************************************************************************
        // ***     Constructor                                                       ***
        // *****************************************************************************
        #region Constructor

        protected WebCubeTask(WebCallContext cc) : base(cc)
        {
            // Deserialization errors surface on first access to APIRequest, which is the trace in
            // OnBegin, not here in the constructor.
            _request = new Lazy<Q>(ValidateRequest);
        }

        // Deserialize the APIRequest from a stream.

        private Q ValidateRequest()
        {
            return Serializer.DeserializeFromStream<Q>(Request.InputStream);
        }

        #endregion

        // *****************************************************************************
        // ***     WebTask Overrides                                                 ***
        // *****************************************************************************
        #region WebTask Overrides

        // OnBegin traces the request and starts a performance event before running the base behavior.

        protected override bool OnBegin()
        {
            // This first access to APIRequest deserializes the body, so a malformed request throws
            // from OnBegin.
            Trace(ShowIO, $"M4288-22: CUBE server ----> {Method} [{APIRequest?.ToString()}]:", ObjectDebugFormatter.ToDebugString(APIRequest));
            // The event is created here and disposed in OnComplete; it measures the whole call
            // including asynchronous work.
            _perfevent = new PerformanceEvent($"CUBE.Web.Server.{Method}");

            return base.OnBegin();
        }

        protected override void OnComplete(Exception error)
        {
            Trace(ShowIO, $"M4288-22: CUBE server <---- {Method} [{APIResult?.ToString()}]:", ObjectDebugFormatter.ToDebugString(APIResult));

            if (error != null)
            {
                // Failed calls also record a key naming the method and exception type, for example
                // CUBE.Web.Server.Query.TimeoutException.
                _perfevent?.AddEventKey($"CUBE.Web.Server.{Method}.{error.GetType().Name}");
            }

            base.OnComplete(error);
            // Disposed after base.OnComplete so the measured time includes the base completion
            // work.
            _perfevent?.Dispose();
        }

        // SetComplete is the intended way to complete web tasks for all CUBE_ APIs. Without an error, it serializes the APIResult to the output stream;
        // on any error the status code is set to 500.

        public override void SetComplete(Exception error = null)
        {
            if (error == null)
            {
                try
                {
                    Response.ContentType = "x-application/dratavel";
                    // Serialization runs only on success; a failure here becomes the task error,
                    // so the client gets 500 instead of a partial body.
                    Serializer.SerializeToStream(Response.OutputStream, APIResult);
                }
                catch (Exception ex)
                {
                    Warning(true, "W4739-17: CUBE web serialization error.", ex);
                    error = ex;
                }
            }

            if (error != null)
            {
                // Any error, from the work or from serialization, forces status 500; content
                // written before the failure may remain in the output.
                Response.StatusCode = 500;
            }

            base.SetComplete(error);
        }

        #endregion
    }
}
