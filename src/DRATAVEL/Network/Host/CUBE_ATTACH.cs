/*
 * Host task for the attach call: the constructor seeds an empty AttachResponse so a result exists
 * before the work runs, and OnBegin replaces it with what CUBEFunctionDriver.Attach returns for
 * the request.
 */
namespace DRATAVEL.Network.Host
{
    using DRATAVEL.Data;
    using DRATAVEL.Network;
    using DRATAVEL.Network.Host;
    using DRATAVEL.Network.Services;
    using DRATAVEL.Diagnostics;
    using Common;

    internal class CUBE_ATTACH : Network.Abstract.WebCubeTask<AttachRequest, AttachResponse>
    {
        public CUBE_ATTACH(WebCallContext cc) : base(cc)
        {
            this.APIResult = new DRATAVEL.Data.AttachResponse();
        }

        protected bool ShowSignature => false;

        protected override bool ShowVerbose => true;

        protected override bool OnBegin()
        {
            // The base begin step runs before the driver call, and its return value is ignored.
            base.OnBegin();
            this.APIResult = CUBEFunctionDriver.Attach(this, this.APIRequest);
            return true;
        }
    }
}
