using QUASADEX.Interfaces;
using QUASADEX.Trust.Abstract;

namespace QUASADEX.Trust.Evidences
{
    /// <summary>
    /// Presents a way to use a generic object as trust evidence against checks from that object.
    /// The object URI is used as the address evidence identity.
    /// </summary>
    public class StaticEvidence : EvidenceReferrer
    {
        public readonly string URL;

        /// <summary>
        /// Passes a null scope to the base, so Scope is always null for this evidence; only URL
        /// identifies it.
        /// </summary>
        public StaticEvidence ( string url ) : base ( null )
        {
            URL = url;
        }
    }
}
