/*
 * Plain quota figures: generation, bytes committed and bytes active.
 */
using System;

namespace Cube.Interface.Quotas
{
    public class NodeStorageQuota
    {
        public Int64 Generation;
        public Int64 BytesCommited;
        public Int64 BytesActive;
    }
}
