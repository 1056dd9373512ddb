/*
 * Stores the request body as new content, with optional retention policy names taken from a
 * header. Put runs asynchronously, so OnBegin returns false. On success, OnPutCompleted adds the
 * content key in base32 as a response header and awaits the job manager's Synchronize before
 * completing the call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Serialization;
using DRATAVEL.Data;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;

namespace DRATAVEL.Network.Host
{
    /// Network service host, PUT method (CUBE-PUT WEB)
    ///
    internal class CUBE_PUT
    : WebTask
    {
        private readonly Lazy<RetentionParameters[]> _retentionrequested;
        private readonly Lazy<PutParameters> _parameters;

        protected RetentionParameters[] RetentionRequested { get { return (_retentionrequested.Value); } }

        protected PutParameters Parameters { get { return (_parameters.Value); } }

        public CUBE_PUT(WebCallContext cc): base(cc)
        {
            _retentionrequested = new Lazy<RetentionParameters[]>(() => ValidateRetention().ToArray());
            _parameters = new Lazy<PutParameters>(this.ValidateParameters);
        }

        private IEnumerable<RetentionParameters> ValidateRetention()
        {
            yield break;
        }

        private PutParameters ValidateParameters()
        {
            PutParameters p = new PutParameters();
            //////// try to extract retention policy parameter
            string policy = (Request.Headers["X-CUBE-4365-05-RetentionPolicy"]);
            if (policy != null)
            {
                // The comma list is split with empty entries dropped and each name trimmed; for
                // example, daily,,weekly gives two policies, and without the header Retention is
                // left unset.
                p.Retention = policy.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(e => e.Trim())
                    .Select(e => new RetentionParameters() { PolicyName = e })
                    .ToList();
            }//////// no retention policies were specified

            ////////
            return (p);
        }

        protected override bool OnBegin()
        {
            PutRequest request = new PutRequest();
            request.Content = Request.InputStream;
            request.Parameters = (Parameters);

            // This function is written asynchronously ...
            CUBEFunctionDriver.Put(this, request).ContinueWith(OnPutCompleted);

            return (false); // we are async
        }

        private async void OnPutCompleted(Task<PutResponse> task)
        {
            Exception exception = null;
            try
            {
                exception = task.Exception;
                // A canceled task also passes this test, but its Result throws, and the catch
                // hands that exception to SetComplete.
                if (task.IsCompleted && !(task.IsFaulted))
                {
                    PutResponse pr = task.Result;
                    
                    byte[] sha256 = (task.Result.ContentKey);
                    this.Response.AddHeader("X4263-15_SHA256", sha256.ToBase32());

                    // defer until finishes with resource
                    await Dispatcher.JobManager.Synchronize();
                }
            }
            catch (Exception ex) { exception = ex; }
            // SetComplete is reached on every path, with null only when the key was written and
            // synchronization finished.
            SetComplete(exception);
        }
    }
}
