namespace SQL2DB.BlockDevices
{
    using SQL2DB.BlockDevices.Abstract;
    using SQL2DB.BlockDevices.Data;

    using Common.Segmentation;

    using System;

    public class PersistentBlockDeviceFile
        : BlockDeviceFile
    {
        public override long FileSize
        {
            // Reports the end of the highest mapped segment, not the total of bytes written.
            get { return this.Map.AllocationLimit; }
        }

        public BlockDeviceSegmentMap Map { get; }

        public PersistentBlockDeviceFile(BlockDeviceContainer container, string name, int fileindex, DeviceKind character)
            : base(container, name, fileindex, character)
        {
            this.Map = new BlockDeviceSegmentMap();
        }

        /// <summary>
        /// Segments with no block are skipped, leaving that part of the caller's buffer untouched.
        /// Returns the length read up to the end of the file, 0 at or past it.
        /// </summary>
        public override int Read(IOParameters io)
        {
            IOParameters p;

            foreach (ReadInstruction<DataBlock> re in this.Map.Read(io.FileOffset, io.Length))
            {
                var block = re.Content;

                if (block != null)
                {
                    // For example, a request at file offset 4096 with buffer offset 100 puts a
                    // segment starting at 6144 at buffer offset 2148.
                    p = new IOParameters(io, re.FileOffset, (Int32)re.Length, io.BufferOffset + (Int32)(re.FileOffset - io.FileOffset));
                    this.Container.Read(this, p, block);
                }
                else { /* no-op; unvisited or overwritten sparse segment */ }
            }

            return (Int32)Math.Max(0L, Math.Min(io.Length, this.FileSize - io.FileOffset));
        }

        public override void Write(IOParameters io)
        {
            // The container stores the data and returns the block that the map records for later
            // reads.
            this.Map.Insert(this.Container.Write(this, io));
        }

        public override void Clear()
        {
            base.Clear();
            this.Map.Clear();
        }
    }
}
