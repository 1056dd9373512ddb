/*
 * Web task for status requests: it awaits the job manager's Synchronize so that due jobs have run,
 * then builds the status response and completes the call asynchronously.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;

using DRATAVEL.Data;
using DRATAVEL.Network.Abstract;

using Common;

namespace DRATAVEL.Network.Host
{
    internal class CUBE_STATUS : WebCubeTask<StatusRequest, StatusResponse>
    {
        // *****************************************************************************
        // ***     Constructor                                                       ***
        // *****************************************************************************
        #region Constructor

        public CUBE_STATUS(WebCallContext cc) : base(cc)
        {
            // Starts with an empty response so the completion trace has a result even when Work
            // fails before assigning one.
            APIResult = new StatusResponse();
        }

        #endregion

        // *****************************************************************************
        // ***     OnBegin                                                           ***
        // *****************************************************************************
        #region INetworkWebTaskState

        protected override bool OnBegin()
        {
            base.OnBegin();

            Work().ContinueWith(t => SetComplete(t.Exception));

            return false;
        }

        private async Task Work()
        {
            // This faults if the job manager is unstarted or final, or if the round's fetch fails;
            // the status call is then skipped and the fault reaches SetComplete as t.Exception.
            await Dispatcher.JobManager.Synchronize();

            APIResult = CUBEFunctionDriver.Status(this, APIRequest);
            Trace(ShowVerbose, "M4517-09: CUBE status response:", ObjectDebugFormatter.ToDebugString(APIResult));
        }

        #endregion
    }
}
