using System;

using DRATAVEL.Data;
using DRATAVEL.Network.Abstract;

using Common;

namespace DRATAVEL.Network.Host
{
    internal class CUBE_SUBSCRIBE : WebCubeTask<SubscribeRequest, SubscribeResponse>
    {
        public CUBE_SUBSCRIBE(WebCallContext cc) : base(cc) { }

        protected override bool OnBegin()
        {
            base.OnBegin();

            // Runs synchronously on the request thread, so returning true completes the task
            // immediately without SetComplete from a continuation.
            APIResult = CUBEFunctionDriver.Subscribe(this, APIRequest);

            // Complete the web task and let the dispatcher know we've completed
            return true;
        }
    }
}
