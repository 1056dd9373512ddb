/*
 * Base for storage commands: a content key, the expected content length and the retention
 * parameters passed to the store.
 */
using BRIVOTEC.Network.Abstract;
using System.Collections.Generic;

namespace BRIVOTEC.Storage.Abstract
{
    public abstract class StorageCommand
    {
        public byte[] ContentKey;

        public long ContentLength;

        public List<DRATAVEL.Data.RetentionParameters> Retention;
    }
}
