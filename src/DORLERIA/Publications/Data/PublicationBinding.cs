/*
 * Records the outcome of binding a publication to an anchor key: disposition, time, repository and
 * any error text.
 */
using System;

using DORLERIA.Changes;

using Common;

namespace DORLERIA.Publications.Data
{
    public class PublicationBinding
    {
        public byte[] AnchorKey;
        public PublicationBindingDisposition Disposition;
        public DateTime PublicationTime;
        public string RepositoryURI;
        public string ErrorMessage; 
    }
}
