/*
 * Header fields for a manifest message: an action name, a content type and a content key.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;

namespace BRIVOTEC.Consensus.Data
{
    public class ManifestMessageHeader
    {
        public string Action;
        public string ContentType;
        public byte[] ContentKey;
    }

}
