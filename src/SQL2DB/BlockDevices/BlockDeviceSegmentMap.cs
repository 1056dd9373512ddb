/*
 * Segment map of data blocks placed by LBA and length, with the allocation limit read from a
 * segment's LBALimit.
 */
namespace SQL2DB.BlockDevices
{
    using SQL2DB.BlockDevices.Data;

    using Common.Segmentation;

    using System.Text;

    public class BlockDeviceSegmentMap : SegmentMap<DataBlock>
    {
        public long AllocationLimit
        {
            get
            {
                // An empty map reports 0. Otherwise the value is the LBALimit of the segment
                // returned for index -1.
                return 0L < base.SegmentCount ? base.GetSegment(-1).LBALimit : 0L;
            }
        }

        public BlockDeviceSegmentMap()
        {
            /* no-op */
        }

        public override string ToString()
        {
            return this.GetType().Name;
        }

        public string ToDebugString()
        {
            var sb = new StringBuilder();

            lock (this.SyncRoot)
            {
                foreach (var seg in this._entries.Values)
                    sb.AppendLine(seg.ToString() + " " + seg.Content?.ToString());
            }

            return sb.ToString();
        }

        public void Insert(DataBlock block)
        {
            // Writes the block's range and timestamp with the block itself as the segment content.
            this.Write(block.LBA, (long)block.Length, block.TS, block, 0L);
        }
    }
}
