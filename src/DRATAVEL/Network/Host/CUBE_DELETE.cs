using Security.OAuth;
using Common;
using Serialization;
using DRATAVEL.Data;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;
using Security.Context;

namespace DRATAVEL.Network.Host
{
    /// Network service host, DELETE method (CUBE-DELETE WEB)
    ///
    internal class CUBE_DELETE
    : WebCubeTask<DeleteRequest, DeleteResponse>
    {
        public CUBE_DELETE(WebCallContext cc): base(cc)
        {
        }

        protected override bool OnBegin()
        {
            // Base setup runs first so that APIRequest is available to the driver.
            base.OnBegin();

            // process a Delete request from stream
            APIResult = (CUBEFunctionDriver.Delete(this, APIRequest)); // interpose a synchronous handler
            return (true);
        }
    }
}
