using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// ATTACH response: one result per attachment written.
    /// </summary>
    public class AttachResponse
    {
        public byte[] AnchorKey;

        public List<AttachResult> Results;
    }
}
