using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// ATTACH request: the anchor and the attachments to write under it.
    /// </summary>
    public class AttachRequest
    {
        public byte[] AnchorKey;

        public List<AttachParameters> Parameters;
    }
}
