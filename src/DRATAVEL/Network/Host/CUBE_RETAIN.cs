/*
 * Web task for retention requests: it first awaits the job manager's Synchronize, then computes
 * the result; a failure in either step completes the call with that error.
 */
using System;
using System.Threading.Tasks;

using DRATAVEL.Data;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Serialization;

using Common;
using Serialization.S4450;

namespace DRATAVEL.Network.Host
{
    internal class CUBE_RETAIN : WebCubeTask<RetentionRequest, RetentionResponse>
    {
        public CUBE_RETAIN(WebCallContext cc) : base(cc) { }

        protected override bool OnBegin()
        {
            base.OnBegin();

            Work().ContinueWith(t => SetComplete(t.Exception));

            return false;
        }

        private async Task Work()
        {
            await Dispatcher.JobManager.Synchronize();
            APIResult = CUBEFunctionDriver.Retain(this, APIRequest);
        }
    }
}
