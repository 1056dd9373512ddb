using QUASADEX.Interfaces;
using Common;

using QUASADEX.Trust;

namespace QUASADEX.Publication
{
    /// <summary>
    /// Annotates a publication record with trust information. It shows trust
    /// statements that are required by the record to be exectued.
    /// </summary>
    public class  PublicationRecordTrustAnnotation : PublicationRecordAnnotation
    {
        public readonly TrustStatement Trust;

        public PublicationRecordTrustAnnotation ( TrustStatement trust )
        {
            Trust = trust;
        }
    }
}
