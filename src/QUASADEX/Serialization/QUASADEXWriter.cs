using QUASADEX.Attributes;
using QUASADEX.Diagnostics;
using QUASADEX.Serialization.Accessors;
using QUASADEX.Serialization.Operations;
using Common;
using Security.Interfaces.Protection;
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace QUASADEX.Serialization
{
    /// <summary>
    /// Represents a portable QUASADEX writer that works over a general stream.
    /// </summary>
    public class QUASADEXWriter : INBWriter
    {
        /// <summary>
        /// Header being built for the record now in progress; replaced by a fresh QUASADEXHeader each
        /// time the state machine enters a Header state from outside one.
        /// </summary>
        private QUASADEXHeader _current;

        public bool IsWriting => State is Writing;

        /// <summary>
        /// Initializes a new QUASADEX writer.
        /// </summary>
        public QUASADEXWriter()
        {
            // Default target is an in-memory buffer that GetOutput hands over once. The stream and
            // path constructors replace only the accessor, so _output stays set but receives
            // nothing they write.
            _output = new MemoryStream();
            _accessor = new DirectStreamAccessor(_output);
            _state = new Initial();
        }

        /// <summary>
        /// Initializes a new QUASADEX writer that works over a given stream and an optional security provider.
        /// </summary>
        /// <param name="s">The base stream for writing encoded data.</param>
        /// <param name="ksf">The optional security key stream factory for asymmetric-key encryption.</param>
        public QUASADEXWriter(Stream s, IKeyStreamFactory ksf = null)
            : this()
        {
            _accessor = new DirectStreamAccessor(s);
            Security = ksf;
        }

        /// <summary>
        /// Initializes a new QUASADEX writer that works over a given path.
        /// </summary>
        /// <param name="localpath">The name of the file to receive written data.</param>
        public QUASADEXWriter(string localpath )
            : this()
        {
            _accessor = new FileStreamAccessor(localpath, true);
        }

        /// <summary>
        /// Creates a new QUASADEX writer over a file.
        /// </summary>
        /// <param name="localpath">The name of the file to receive written data.</param>
        /// <returns></returns>
        public static QUASADEXWriter Create(string localpath)
        {
            return new QUASADEXWriter(localpath);
        }

        /// <summary>
        /// Creates a new QUASADEX writer over a stream.
        /// </summary>
        /// <param name="stream">The stream that receives written data.</param>
        /// <returns></returns>
        public static QUASADEXWriter Create(Stream stream)
        {
            return new QUASADEXWriter(stream);
        }

        /// <summary>
        /// Creates a new QUASADEX writer over a stream.
        /// </summary>
        /// <param name="stream">The stream that receives written data.</param>
        /// <param name="security">The optional security provider to use for encryption.</param>
        /// <returns></returns>
        public static QUASADEXWriter Create(Stream stream, IKeyStreamFactory security)
        {
            return new QUASADEXWriter(stream, security);
        }

        /// <summary>
        /// Gets or sets the security provider for encrypting content.
        /// </summary>
        public IKeyStreamFactory Security
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a flag that enables serialization of canonical QUASADEX data.
        /// </summary>
        public bool Canonical
        {
            get;
            set;
        }

        /// <summary>
        /// Enables or disables compression of the payload content on a QUASADEX writer.
        /// </summary>
        /// <returns></returns>
        public QUASADEXWriter WithCompression(bool enable = true)
        {
            EnableCompression = enable;
            return this;
        }

        /// <summary>
        /// Gets / sets a flag that controls compression of the payload content.
        /// </summary>
        public bool EnableCompression { get; set; }

        /// <summary>
        /// Encodes a syntax id in the header.
        /// </summary>
        /// <param name="id"></param>
        public void WriteKind(SyntaxIdentifier id)
        {
            // A new record may start from Initial or after a finished one (Footer), so one writer
            // can emit several records in sequence.
            if (State is Initial || State is Footer)
                SetState(new HeaderStart());

            if (State is HeaderStart)
            {
                _current.Kind = id;
                SetState(new HeaderKind());
                return;
            }

            throw new InvalidOperationException("E2480-09: QUASADEX writer cannot set kind in state [" + State + "].");

        }

        /// <summary>
        /// Encodes a digest in the header.
        /// </summary>
        /// <param name="digest"></param>
        public void WriteDigest(byte[] digest)
        {
            if (State is HeaderKind)
            {
                // Only Signature records carry a digest; the kind must already be set, which the
                // HeaderKind state guarantees.
                if( _current.Kind != SyntaxIdentifier.Signature )
                    throw new ArgumentException("Digest not allowed in " + _current.Kind + " syntax.");
                _current.Digest = digest;
                return;
            }

            throw new InvalidOperationException("Cannot set digest in state [" + State + "].");
        }


        /// <summary>
        /// Encodes a buffer as main payload content
        /// </summary>
        /// <param name="data"></param>
        public QUASADEXHeader WriteContent(byte[] data)
        {
            return EncodeContent(new MemoryStream(data));
        }

        /// <summary>
        /// Encodes a stream as main payload content.
        /// </summary>
        /// <param name="s"></param>
        public QUASADEXHeader WriteContent(Stream s)
        {
            return EncodeContent(s);
        }

        /// <summary>
        /// Prepares the QUASADEX writer to accept data as a content encoding operation.
        /// </summary>
        /// <remarks>QUASADEX writer can be loaded with content for a single QUASADEX header.</remarks>
        public void WriteContentBegin()
        {
            // Begin is idempotent: repeated WriteNumber/WriteBuffer calls stay in Writing and
            // append to the same _content buffer.
            if (State is Initial)
                SetState(new HeaderStart());

            if (State is Writing)
                return;

            if (State is Header)
            {
                SetState(new Writing());
                return;
            }
                
            throw new InvalidOperationException("E2636-26: QUASADEX writer cannot begin content in state [" + State + "].");

        }

        /// <summary>
        /// Encodes the content written so far. Like <see cref="M:WriteContent"/>, this method encodes the actual payload data.
        /// </summary>
        /// <returns>The QUASADEX header that encodes the node in a portable manner.</returns>
        public QUASADEXHeader WriteContentEnd()
        {
            // Ending without any writes still emits a record with empty content.
            if (_content != null)
                _content.Position = 0;
            return EncodeContent(_content ?? new MemoryStream());
        }

        /// <summary>
        /// Gets the output stream associated with QUASADEX writing.
        /// </summary>
        /// <returns></returns>
        public MemoryStream GetOutput()
        {
            var result = _output;
            // Ownership of the buffer moves to the caller; a second call throws because the field
            // is cleared here.
            if (result == null)
                throw new InvalidOperationException("E2367-04: QUASADEX writer output was not associated.");

            _output = null;
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Writes a number to the current QUASADEX envelope content.
        /// </summary>
        /// <param name="number"></param>
        public void WriteNumber( long number )
        {
            WriteContentBegin();
            if (ClassTrace.IsTraceEnabled(typeof(CRSerializationTraceFlag)))
                Log.Debug("[CR.W] <-- N {0}", number);
            _content.WriteVarInteger(number);
        }

        /// <summary>
        /// Writes a chunk of data to the current QUASADEX envelope content.
        /// </summary>
        /// <param name="buffer"></param>
        public void WriteBuffer( byte[] buffer )
        {
            WriteContentBegin();
            if (ClassTrace.IsTraceEnabled(typeof(CRSerializationTraceFlag)))
                Log.Debug("[CR.W] <-- B {0}\n{1}", buffer.Length, HexDump.Convert(buffer, 16) );
            _content.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Writes a header to the output file operation.
        /// </summary>
        /// <param name="write"></param>
        private void WriteHeader(FileWriteOperation write)
        {
            Stream headerstream = EncodeHeader();
            // QUASADEX Header format:
            //
            // |xx|.........|x x ..... x...............x....|
            //
            // where x = fixed-width varint , one byte per
            //       . = header buffer data, variable byte length
            //
            // QUASADEX header must be 16 bytes or less.
            //
            int final = _current.SetHeaderLength(headerstream.Length);

            //
            // Now assemble the encoded header...
            //
            MemoryStream temp;
            temp = new MemoryStream();

            temp.WriteVarInteger((int)(_current.Kind));             // kind

            var bitmask = _current.GetBitmap();
            temp.WriteVarInteger(bitmask);

            if (_current.HasContent)
                temp.WriteVarInteger(_current.ContentLength);       // content length

            if (_current.HasHeader)
                temp.WriteVarInteger(_current.HeaderLength);        // header length

            byte[] buffer = temp.ToArray();
            // Two of the 16 bytes are reserved for the CRC16, so kind, bitmap and optional lengths
            // must fit in 14. Each value is a varint, so large content lengths can overflow this.
            if (buffer.Length + 2 > 16)                             // 16 bytes (total with crc16 prefix)
                throw new Exception("[QUASADEXWriter] header overflow, the maximum size for the fixed length header has been exceeded.");

            byte[] fixedheader = new byte[16];
            Array.Copy(buffer, fixedheader, buffer.Length);

            // Unused bytes between the encoded fields and the checksum are padded; random unless
            // Canonical, so identical input gives different bytes.
            FillPadding(fixedheader, buffer.Length, (14 - buffer.Length));
            QUASADEXHeader.SetHeaderChecksum(fixedheader);

            //
            // Write out to the file....
            write.WriteBytes(fixedheader);                          // fixed width portion of QUASADEX header... 16 bytes...
            write.WriteStream(headerstream);                        // header portion of QUASADEX header... variable size ...
            //

            WritePadding(write, final);
        }

        /// <summary>
        /// Fills a buffer of bytes with random padding data.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        private void FillPadding(byte[] buffer, int offset, int length)
        {
            var temp = new byte[length];
            // Canonical mode leaves padding as zeros so equal content yields byte-identical
            // records.
            if( Canonical == false )
                RandomNumberGenerator.Create().GetBytes(temp);
            Array.Copy(temp, 0, buffer, offset, length);
        }

        /// <summary>
        /// Writes a buffer of random padding data to a file operation.
        /// </summary>
        /// <param name="write"></param>
        /// <param name="padding"></param>
        private void WritePadding(FileWriteOperation write, int padding)
        {
            var final = new byte[padding];
            FillPadding(final, 0, padding);
            write.WriteBytes(final);
        }

        /// <summary>
        /// Encodes a header and exposes the output data as a readable stream.
        /// </summary>
        /// <returns>The output content with the encoded QUASADEX header.</returns>
        private Stream EncodeHeader()
        {
            var result = new MemoryStream();
            return result;
        }

        /// <summary>
        /// Copies the content into a memory stream, compressing it when enabled.
        /// </summary>
        /// <param name="contentargument"></param>
        private MemoryStream PrepareContent(Stream contentargument)
        {
            _current.Compressed = false;

            MemoryStream output;

            if (EnableCompression)
            {
                MemoryStream current = new MemoryStream();
                contentargument.CopyTo(current);
                current.Position = 0;
                // Payloads under 256 bytes are stored uncompressed and the Compressed flag stays
                // false, since gzip overhead would outweigh any gain.
                if (current.Length < 256)
                {
                    output = current;
                }
                else
                {
                    _current.Compressed = true;

                    output = new MemoryStream();
                    // The GZipStream must be disposed before output is read, so the gzip trailer
                    // is written; output is left positioned at its end, which ToArray ignores.
                    using (GZipStream compressed = new GZipStream(output, CompressionMode.Compress))
                    {
                        current.CopyTo(compressed);
                    }
                }
            }
            else
            {
                if (contentargument is MemoryStream)
                {
                    // A caller's MemoryStream is reused and rewound rather than copied, so its
                    // position changes.
                    output = contentargument as MemoryStream;
                    output.Position = 0;
                }
                else
                {
                    output = new MemoryStream();
                    contentargument.CopyTo(output);
                    output.Position = 0;
                }
            }

            return output;
        }

        /// <summary>
        /// Encodes a primary content payload.
        /// </summary>
        /// <param name="contentargument"></param>
        private QUASADEXHeader EncodeContent(Stream contentargument)
        {
            if (State is Initial)
                SetState(new HeaderStart());

            // Content may follow a header state or buffered writing; encoding twice without a new
            // WriteKind fails because Footer is not accepted.
            if ((State is Header) || (State is Writing))
                SetState(new Content());
            else
                throw new InvalidOperationException("E2967-12: QUASADEX writer can not encode in state [" + State + "].");

            byte[] content = PrepareContent(contentargument).ToArray();

            // The digest is taken over the prepared bytes, i.e. after compression, and before
            // encryption is applied by the write operation. A digest supplied through WriteDigest
            // is kept as given.
            _current.IncludeDigest = (_current.Kind == SyntaxIdentifier.Signature);
            if (_current.Digest == null && _current.IncludeDigest)
                _current.Digest = SHA256.Create().ComputeHash( content );

            _current.ContentLength = content.Length;

            QUASADEXHeader outcoming;
            using (FileWriteOperation write = new FileWriteOperation())
            {
                write.UseStream(_accessor);

                // Positions are recorded only on seekable outputs; on other streams RecordPosition
                // and ContentOffset are left unset.
                if (write.CanSeek)
                    _current.RecordPosition = write.Position;

                if (Security != null)
                {
                    write.SetSecurity(Security);
                    _current.Security = Security;
                    // The IV comes from the key stream set up just above, so SetSecurity must
                    // precede reading it.
                    _current.IV = write.K.IV;
                }

                //
                // Write the output header
                //
                WriteHeader(write);

                if (write.CanSeek)
                    _current.ContentOffset = write.Position.Value - _current.RecordPosition.Value;

                write.WriteBytes(content);

                WritePadding(write, _current.PaddingLength);

                if (_current.HasDigest)
                    write.WriteBytes(_current.Digest);

                outcoming = _current;
                write.Flush();
            }

            SetState(new Footer());

            outcoming.Origin = this;
            return outcoming;
        }

        private StateBase _state;

        private QUASADEXWriter.StateBase State => _state;


        private abstract class StateBase
        {
            public override string ToString()
            {
                return this.GetType().Name;
            }
        }

        private abstract class Header : StateBase { }

        private class Initial : StateBase { }

        private class HeaderStart : Header { }

        private class HeaderKind : Header { }

        private class Writing : StateBase { }

        private class Content : StateBase { }

        private class Footer : StateBase { }


        /// <summary>
        /// Operates a state transition.
        /// </summary>
        /// <param name="state"></param>
        private void SetState(StateBase state )
        {
            // Re-entering the same state type is a no-op, so the header and buffer are not reset
            // mid-record.
            if (_state.GetType() == state.GetType())
                return;

            var oldstate = _state;

            _state = state;

            // A new header is created only when entering the Header family from outside it;
            // HeaderStart to HeaderKind keeps the same header.
            if (!(oldstate is Header) && (State is Header))
            {
                _current = new QUASADEXHeader();
                _content = null;
            }

            if (State is Writing)
                _content = new MemoryStream();
        }

        StreamAccessor _accessor;
        MemoryStream _content;
        MemoryStream _output;
    }
}
