/*
 * Stores each write as a pooled copy in a segment map keyed by file offset, and serves reads by
 * walking that map's segments for the requested range. Both paths copy through io.BufferPtr when
 * it is nonzero and through io.Buffer otherwise, with segment positions turned into buffer offsets
 * relative to io.FileOffset. Segments with no content are zero-filled, unlike the persistent file,
 * which leaves that part of the buffer untouched. Trace lines are logged only while the block
 * device IO trace flag is enabled.
 */
namespace SQL2DB.BlockDevices
{
    using Common;
    using Common.Buffering;
    using Common.Segmentation;

    using SQL2DB.Interop;

    using System;


    using Abstract;
    using Diagnostics;
    using Data;

    /// <summary>
    /// Keeps TEMP device data in memory only: pooled byte arrays indexed by file offset, never
    /// handed to the container.
    /// </summary>
    internal class TemporaryBlockDeviceFile : BlockDeviceFile
    {
        /// <summary>
        /// Holds references to the pooled chunks written so far, so their data lives as long as
        /// this file's map keeps them.
        /// </summary>
        private BufferMap Map { get; }

        public TemporaryBlockDeviceFile(BlockDeviceContainer container, string name, int fileindex)
            : base(container, name, fileindex, DeviceKind.TEMP)
        {
            this.Map = new BufferMap();
        }

        private BufferPool Pool
        {
            get { return BufferPool.Instance; }
        }

        /// <summary>
        /// Checked on every Trace call, so a change to the trace flag applies from the next read or
        /// write.
        /// </summary>
        protected virtual bool ShowIO
        {
            get { return ClassTrace.IsTraceEnabled(typeof(BlockDeviceIOTraceFlag)); }
        }

        private void Trace(string message)
        {
            if (this.ShowIO)
            {
                Log
                .Create(LogSeverity.Information)
                .WithHeader(message)
                .Submit();
            }
        }

        #region Implementation
        private class BufferMap : SegmentMap<byte[]>
        {
            public BufferMap()
            { /* no-op */ }
        }

        #region IBlockDeviceAPIs Members
        /// <summary>
        /// Returns io.Length whatever the map holds, so the caller always sees a full-length read.
        /// </summary>
        public override Int32 Read(IOParameters io)
        {
            Int32 count, offset;

            foreach (var re in this.Map.Read(io.FileOffset, io.Length))
            {
                count = (Int32)re.Length;
                // For example, io.FileOffset 512 with BufferOffset 0 and a segment at 1536 gives
                // buffer offset 1024.
                offset = io.BufferOffset + (Int32)(re.FileOffset - io.FileOffset);
                var block = re.Content;

                if (block != null)
                {
                    // A nonzero BufferPtr takes precedence, and io.Buffer is then ignored.
                    if (IntPtr.Zero != io.BufferPtr)
                    {
                        // ContentOffset places the segment inside its chunk, needed when the
                        // segment covers only part of an earlier write.
                        System.Runtime.InteropServices.Marshal.Copy(block, (Int32)re.ContentOffset, io.BufferPtr + offset, count);
                    }
                    else
                    {
                        Array.Copy(block, re.ContentOffset, io.Buffer, offset, count);
                    }
                }
                else
                {
                    if (IntPtr.Zero != io.BufferPtr)
                    {
                        NativeMemoryHelper.VdbMemoryZero(io.BufferPtr + offset, count);
                    }
                    else
                    {
                        Array.Clear(io.Buffer, offset, (Int32)re.Length);
                    }
                }
            }

            // The range is printed in hex as start and end, for example offset 512 and length 1024
            // give [00000200..00000600].
            this.Trace("----> R-DATA " + this.FileIndex + " " + this.Characteristic.ToString().PadRight(8) + " [" + io.FileOffset.ToString("X8") + ".." + (io.FileOffset + io.Length).ToString("X8") + "]");

            return io.Length;
        }

        public override void Write(IOParameters io)
        {
            var count = io.Length;
            // The data is copied into a pooled chunk because the map keeps a reference. The
            // caller's memory may be reused after Write returns.
            var chunk = this.Pool.Allocate(count);

            if (IntPtr.Zero != io.BufferPtr)
                System.Runtime.InteropServices.Marshal.Copy(io.BufferPtr + io.BufferOffset, chunk, 0, count);
            else
                Array.Copy(io.Buffer, io.BufferOffset, chunk, 0, count);

            // The chunk holds only this write, so its content starts at offset 0.
            this.Map.Write(io.FileOffset, count, 0, chunk, 0L);

            this.Trace("<---- W-DATA " + this.FileIndex + " " + this.Characteristic.ToString().PadRight(8) + " [" + io.FileOffset.ToString("X8") + ".." + (io.FileOffset + io.Length).ToString("X8") + "]");
        }
        #endregion
        #endregion
    }
}
