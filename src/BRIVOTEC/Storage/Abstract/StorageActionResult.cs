/*
 * Common outcome of a storage action: content key, byte count, the locators holding the content, a
 * numeric status and error text.
 */
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Storage.Serialization;
using System.Collections.Generic;
using BRIVOTEC.Network;

namespace BRIVOTEC.Storage.Abstract
{
    public abstract class StorageActionResult
    {
        public byte[] ContentKey;

        public long BytesReceived;

        public List<IContentLocator> Locators;

        public int Status;

        public string ErrorMessage;
    }
}
