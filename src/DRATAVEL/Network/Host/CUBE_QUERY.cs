/*
 * Web task that runs the query on a pool thread and completes the call once the query task ends,
 * passing on any exception it raised.
 */
using System;
using System.Threading.Tasks;

using DRATAVEL.Data;
using DRATAVEL.Network.Abstract;

using Common;

namespace DRATAVEL.Network.Host
{
    internal class CUBE_QUERY : WebCubeTask<QueryRequest, QueryResponse>
    {
        public CUBE_QUERY(WebCallContext cc) : base(cc) { }

        protected override bool OnBegin()
        {
            base.OnBegin();

            Task.Factory.StartNew(() => CUBEFunctionDriver.Query(this, APIRequest)).ContinueWith(OnQueryCompleted);

            // Returning false leaves the call open; OnQueryCompleted finishes it.
            return false;
        }

        private void OnQueryCompleted(Task<QueryResponse> task)
        {
            if (task.Status == TaskStatus.RanToCompletion)
            {
                APIResult = task.Result;
            }

            // Complete the web task and let the dispatcher know we've completed
            SetComplete(task.Exception);
        }
    }
}
