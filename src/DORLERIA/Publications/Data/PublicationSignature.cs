/*
 * Records one user's signature outcome, with the signed data and any error.
 */
using System;

namespace DORLERIA.Publications.Data
{
    public class PublicationSignature
    {
        public string UserName;
        public object OriginalData;
        public SignatureDisposition Disposition;
        public Exception Error;
    }
}
