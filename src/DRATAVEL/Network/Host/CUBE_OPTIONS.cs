/*
 * Answers OPTIONS with the allowed methods and the caller's user name, or anonymous when there is
 * none. If the client sends an API version header, that version is checked first against the
 * configured range.
 */
using System;
using Common;

namespace DRATAVEL.Network.Host
{
    /// Network service host, OPTIONS method (CUBE-OPTIONS WEB)
    ///
    internal class CUBE_OPTIONS
    : Abstract.WebTask
    {
        public CUBE_OPTIONS(WebCallContext cc): base(cc)
        {
        }

        protected override bool OnBegin()
        {
            try
            {
                string apiversion = (Request.Headers["X-CubeAPIVersion"]);
                if (null != apiversion)
                {
                    // Version.TryParse needs at least major.minor, so 3 alone is malformed; a
                    // version outside the minimum to maximum range throws, and each bound itself
                    // passes.
                    if (System.Version.TryParse(apiversion, out System.Version vx))
                    {
                        if (vx < DRATAVELWebConfiguration.MinimumVersionRequired || DRATAVELWebConfiguration.MaximumVersionSupported < vx)
                        {
                            throw new NotSupportedException("E4910-15: client version " + vx + " was not supported.");
                        }
                    }
                    else throw new ArgumentException("E4910-13: version argument malformed.");

                }
                Response.StatusCode = ((int)200);
                Response.AddHeader("Allow", "OPTIONS, GET, HEAD, POST");
                Response.AddHeader("X-Cube-UserName", CC.Ticket.UserName ?? "anonymous");
            }
            catch (Exception ex)
            {
                // A missing version header skips the check; any failure in the block becomes a 403
                // with a plain-text summary instead of propagating.
                this.Warning(true, "W4910-12: CUBE method OPTIONS failed (403): " + ex.Message, ex);
                Response.StatusCode = ((int)403); // forbidden
                Response.ContentType = "text/plain";
                Response.Write(ex.ToSummaryString());
            }
            return (true);
        }
    }
}
