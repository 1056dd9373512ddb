/*
 * Stream view of a block-device file: each read or write turns the current Position into the file
 * offset of an IOParameters and passes it to the file, and Length is the file's FileSize.
 */
namespace SQL2DB.BlockDevices
{
    using SQL2DB.BlockDevices.Abstract;
    using System;
    using System.IO;

    public class BlockDeviceStream : Stream
    {
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { return this.File.FileSize; }
        }

        public override long Position
        {
            get;
            set;
        }

        public BlockDeviceFile File { get; }

        public BlockDeviceStream(BlockDeviceFile file)
        {
            this.File = (file ?? throw new ArgumentNullException("file"));
        }

        /// <summary>
        /// Each write is passed straight to the file, so nothing is held here to flush.
        /// </summary>
        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Position moves forward only by a positive returned count, so a read at or past the
            // end leaves it where it was.
            var n = this.File.Read(new IOParameters(this.Position, count, buffer, offset));

            if (0 < n)
                this.Position += n;

            return n;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    // Begin sets the position as given, with no check against negative values.
                    this.Position = offset;
                    break;

                case SeekOrigin.Current:
                    // Current clamps at zero. For example, Position 10 with offset -25 gives 0,
                    // not -15.
                    this.Position = 0L <= (this.Position + offset) ? this.Position + offset : 0L;
                    break;

                default:
                    // End and any other origin throw, even though CanSeek is true.
                    throw new NotSupportedException("E4225-15: seek option " + origin.ToString() + " was not supported.");
            }

            return this.Position;
        }

        public override void SetLength(long value)
        {
            // Length comes from the file's FileSize, so it cannot be set here.
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.File.Write(new IOParameters(this.Position, count, buffer, offset));
            // Position advances by the full requested count, whatever the file did with the write.
            this.Position += count;
        }
    }
}
