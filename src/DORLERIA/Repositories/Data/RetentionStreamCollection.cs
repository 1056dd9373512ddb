/*
 * Holds a list of per-stream records, each giving a key, a file size and a metadata flag; the list
 * starts as null.
 */
using System.Collections.Generic;

namespace DORLERIA.Repositories.Data
{
    public class RetentionStreamCollection
    {
        public List<RetentionStreamInfo> StreamInfos;
    }

    public class RetentionStreamInfo
    {
        public byte[] StreamKey;
        public long FileSize;
        public bool IsMetadata;
    }
}
