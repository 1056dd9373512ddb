using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// Parameters of a PUT: the expected content key and length, and the retention to apply.
    /// </summary>
    public class PutParameters
    {
        public byte[] ContentKey;

        public long ContentLength;

        public List<RetentionParameters> Retention;
    }
}
