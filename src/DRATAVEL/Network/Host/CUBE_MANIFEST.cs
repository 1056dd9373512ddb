/*
 * Runs CUBEFunctionDriver.Manifest for the decoded request on a separate task and finishes the
 * call from its continuation. OnBegin returns false after scheduling the work. OnCompleted sets
 * APIResult only when the task ran to completion, then passes any exception to SetComplete.
 */
using System;
using System.Threading.Tasks;
using Common;
using Serialization;
using DRATAVEL.Data;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;

namespace DRATAVEL.Network.Host
{
    /// Network service host, MANIFEST method (CUBE-MANIFEST WEB)
    ///
    internal class CUBE_MANIFEST
    : WebCubeTask<ManifestRequest, ManifestResponse>
    {
        public CUBE_MANIFEST(WebCallContext cc): base(cc)
        {
        }

        protected override bool OnBegin()
        {
            base.OnBegin();
            Task<ManifestResponse> task =
                Task.Factory.StartNew(() => CUBEFunctionDriver.Manifest(this, APIRequest));
            task.ContinueWith(OnCompleted);
            return (false);
        }

        private void OnCompleted(Task<ManifestResponse> task)
        {
            if (task.Status == TaskStatus.RanToCompletion)
            {
                APIResult = (task.Result); // null if throws
            }
            this.SetComplete(task.Exception);
        }
    }
}
