using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using QUASADEX.Attributes;
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Serialization.Accessors;
using QUASADEX.Serialization.Operations;
using Common;
using Security.Interfaces.Protection;

namespace QUASADEX.Serialization
{
    /// <summary>
    /// The QUASADEXReader is a sequential QUASADEX file content reader. The ReadHeader() method is similar
    /// to a forward only, read only cursor, in that you must process every row (header) in
    /// the file for a complete scan. The state transitions of this based on the header. If
    /// the header has content you may read the content. After processing each header you 
    /// must call ReadHeader() to proceed to the next header and reset the state.
    /// </summary>
    public class QUASADEXReader : Common.INBReader
    {
        private abstract class StateBase
        {
            public override string ToString()
            {
                return GetType().Name;
            }
        }
        private class Initial : StateBase
        {
        }
        private class Header : StateBase
        {
        }
        private class Content : StateBase
        {
        }
        private class Reading : StateBase
        {
        }
        private class Footer : StateBase
        {
        }
        private class Eof : StateBase
        {
        }

        private readonly StreamAccessor _accessor;

        private StateBase _state;
        private QUASADEXHeader _current;
        private long? _readpos;
        private MemoryStream _content;

        private StateBase State => _state;

        public IKeyStreamFactory Security { get; set; }

        public QUASADEXHeader Current { get { return _current; } }

        private QUASADEXReader()
        {
            _state = new Initial();
        }

        public QUASADEXReader(Stream s)
            : this()
        {
            _accessor = new DirectStreamAccessor(s);
        }

        public QUASADEXReader(Stream s, IKeyStreamFactory ksf)
            : this()
        {
            _accessor = new DirectStreamAccessor(s);
            Security = ksf;
        }

        public QUASADEXReader(Func<Stream> factory, IKeyStreamFactory ksf)
            : this()
        {
            Security = ksf;
            _accessor = new LazyStreamAccessor(factory);
        }

        public QUASADEXReader(string localpath)
            : this()
        {
            _accessor = new FileStreamAccessor(localpath, false);
        }

        public static QUASADEXReader Create(string localpath)
        {
            return new QUASADEXReader(localpath);
        }

        public static QUASADEXReader Create(Stream stream)
        {
            return new QUASADEXReader(stream);
        }

        public static QUASADEXReader Create(Stream stream, IKeyStreamFactory security)
        {
            return new QUASADEXReader(stream) { Security = security };
        }

        public override string ToString() => GetType().Name + "(" + State + ")";

        /// <summary>
        /// The QUASADEX reader will iterate over the records (headers) in the stream. When called
        /// the stream will be read and a new header will be returned, or null will be returned
        /// when there are no more header records in the stream.
        /// </summary>
        /// <returns>a header, or null for EOF</returns>
        public IEnumerable<QUASADEXHeader> Read()
        {
            QUASADEXHeader header;
            while ((header = ReadHeader())!=null)
            {
                yield return header;
            }
        }

        /// <summary>
        /// The QUASADEX file reader is a sequential reader.
        /// 
        /// When called the reader reads and creates a new
        /// header, or returns null when at EOF.
        /// </summary>
        public QUASADEXHeader ReadHeader()
        {
            // Entering Header creates a fresh _current and flushes the accessor; reading starts at
            // _readpos, the previous record's limit.
            SetState(new Header());
            using (var read = CreateOperation(_readpos))
            {
                // EOF if the accessor is at EOF
                if (read.IsAtEndOfFile)
                {
                    SetState(new Eof());
                    // _current was cleared when Eof was set, so this returns null.
                    return _current;
                }

                var recordposition = read.Position;
                var headerpayload = read.ReadBytes(1 * 16);
                if (headerpayload == null)
                {
                    // flush(), to make sure every thing was written finished before we stop.
                    read.Flush();
                    SetState(new Eof());
                    return _current;
                }
                _current.RecordPosition = recordposition;

                int prefixblocksread = 1;
                if (Security != null)
                {
                    // initiate secure read
                    _current.Security = Security;
                    // With security, the first block is the IV, and the real header is the next
                    // decrypted block; this moves the content offset by one block.
                    _current.IV = headerpayload;
                    read.SetSecurity(_current.Security, headerpayload, 0);
                    headerpayload = read.ReadBytes(1 * 16);
                    prefixblocksread += 1;
                }

                // now we have to verify that the header payload is the expected header
                if (!QUASADEXHeader.VerifyHeaderChecksum(headerpayload))
                {
                    // A wrong key or a damaged file both show up as a checksum mismatch here.
                    throw new SecurityIntegrityException("E2184-08: CFSCR header checksum error.");
                }
                var headercontent = new MemoryStream(headerpayload);

                _current.Kind = (SyntaxIdentifier)headercontent.ReadVarInteger();
                _current.SetBitmap(headercontent.ReadVarInteger());
                if (_current.HasContent)
                {
                    _current.ContentLength = headercontent.ReadVarInteger();
                    // The range check keeps the length within what a single byte array read can
                    // hold.
                    if (_current.ContentLength < 0 || _current.ContentLength > int.MaxValue)
                    {
                        throw new SecurityIntegrityException("CFSCR header content length error.");
                    }
                }
                if (_current.HasHeader)
                {
                    _current.HeaderLength = headercontent.ReadVarInteger();
                }
                // Content starts after the prefix blocks and any extension, e.g. an encrypted
                // record with no extension starts at 32 bytes.
                _current.ContentOffset = (prefixblocksread + _current.HeaderLength) * QUASADEXHeader.BlockSize;

                // a variable header extension is not supported
                if (_current.HeaderLength > 0)
                {
                    throw new NotSupportedException("[QUASADEXReader] variable header extension is not supported.");
                }

                // Entering Content sets _readpos to ContentLimit, so the next ReadHeader skips
                // this record whether or not its content is read.
                SetState(new Content());
                return _current;
            }
        }

        /// <summary>
        /// Method to be called one time to discover the length of the content and read the content from the stream. The
        /// method returns the complete stream of content, including any name value pairs.
        /// </summary>
        public Stream ReadContent()
        {
            StartReading();
            // Copies the buffer so the caller's stream does not move the reader's position.
            return new MemoryStream(_content.ToArray());
        }

        public MemoryStream ReadContent(QUASADEXHeader header)
        {
            using (var operation = new FileReadOperation())
            {
                operation.UseStream(_accessor, header.ContentPosition);
                // The key stream offset is relative to the block after the IV block, which is why
                // one block is subtracted.
                operation.SetSecurity(header.Security, header.IV, header.ContentOffset - (QUASADEXHeader.BlockSize));
                byte[] buffer = operation.ReadBytes(header.ContentLength);
                return header.Compressed ? Inflate(new MemoryStream(buffer)) : new MemoryStream(buffer);
            }
        }

        /// <summary>
        /// Inflates compressed content into a new stream positioned at its start.
        /// </summary>
        private static MemoryStream Inflate(Stream content)
        {
            var memorystream = new MemoryStream();
            using (var gzip = new GZipStream(content, CompressionMode.Decompress))
            {
                gzip.CopyTo(memorystream);
            }
            memorystream.Position = 0;
            return memorystream;
        }


        /// <summary>
        /// Read the entire content and return it, typically in the form of a plain text 
        /// xml or javascript serialization.
        /// </summary>
        public string ReadContentAsString()
        {
            StartReading();
            return System.Text.Encoding.UTF8.GetString(_content.ToArray());
        }


        /// <summary>
        /// Called to transition past the content. This method will position the reader after
        /// any digest of this record.
        /// </summary>
        public void ReadComplete()
        {
            // Has an effect only before reading starts; after content is loaded the state stays
            // Reading.
            if (State is Content)
            {
                SetState(new Footer());
            }            
        }

        /// <summary>
        /// Called to read a number (signed variable base 128 int64) from the content.
        /// </summary>
        public long ReadNumber()
        {
            StartReading();
            var value = _content.ReadVarInteger();
            if (ClassTrace.IsTraceEnabled(typeof(CRSerializationTraceFlag)))
            {
                Common.Log.Debug($"[CR.R] --> {value}");
            }
            return value;
        }

        /// <summary>
        /// Called to read a buffer from the content. The bytelength is the expected number of bytes
        /// to be read. The operation will throw an exception if the expected number of bytes are not
        /// successfully read.
        /// </summary>
        public byte[] ReadBuffer(long bytelength)
        {
            StartReading();
            var value = ReadContentBytes(bytelength);
            if (ClassTrace.IsTraceEnabled(typeof(CRSerializationTraceFlag)))
            {
                Common.Log.Debug("[CR.R] --> {0}\n{1}", value.Length, Common.HexDump.Convert(value, 16));
            }
            return value;
        }




        // private methods

        private FileReadOperation CreateOperation(long? position)
        {
            var read = new FileReadOperation();
            read.UseStream(_accessor, position);
            return read;
        }


        private void ReadDigest(FileReadOperation read)
        {
            if (_current.HasDigest)
            {
                _current.Digest = read.ReadBytes(32);
            }
        }

        private void LoadContentStream()
        {
            using (var read = CreateOperation(_current.ContentPosition))
            {
                SetSecurity(read, 0);
                // Reads the stored length; with compression this is the compressed size, and the
                // inflated data replaces it.
                var content = new MemoryStream(read.ReadBytes(_current.ContentLength));
                if (content.Length != _current.ContentLength)
                {
                    throw new Exception("failed to read desired content.");
                }
                _content = _current.Compressed ? Inflate(content) : content;
                // Padding and digest are consumed so the digest is available after the content is
                // loaded.
                read.ReadBytes(_current.PaddingLength);
                ReadDigest(read);
            }
        }

        private void SetSecurity(FileReadOperation read, long offset)
        {
            if (_current.Security != null)
            {
                // Important: the content position is the content of the header block
                // and additional content after the first block.
                offset += _current.ContentOffset - _current.Security.BlockSize;
                read.SetSecurity(_current.Security, _current.IV, offset);
            }
        }

        private void SkipContentStream()
        {
            using (var read = CreateOperation(_current.ContentPosition))
            {
                SetSecurity(read, 0);
                read.SkipBytes(_current.PaddedContentLength);
                ReadDigest(read);
            }
        }

        private void StartReading()
        {
            // Only the first read loads content; later calls keep reading the same buffer.
            if (State is Reading)
            {
                return;
            }
            if (State is Content)
            {
                SetState(new Reading());
                return;
            }
            throw new InvalidOperationException("Unable to initiate reading in state [" + State + "].");
        }

        private byte[] ReadContentBytes(long length)
        {
            if (length < 0 || length > _content.Length - _content.Position)
            {
                throw new Exception("read error, bad length.");
            }
            var bytes = new byte[length];
            var read = _content.Read(bytes, 0, bytes.Length);
            if (read != length)
            {
                throw new Exception("read error, bad length.");
            }
            return bytes;
        }

        private void SetState(StateBase state)
        {
            // Setting the same state type again does nothing, so repeated ReadContent or
            // ReadNumber calls do not reload content.
            if (_state.GetType() == state.GetType())
            {
                return;
            }
            _state = state;
            if (State is Header)
            {
                InitializeNewHeader();
                FlushAccessor();
                return;
            }
            if (State is Content)
            {
                _readpos = _current.ContentLimit;
                return;
            }
            if (State is Reading)
            {
                LoadContentStream();
                return;
            }
            if (State is Footer)
            {
                SkipContentStream();
                return;
            }
            if (State is Eof)
            {
                // Clearing _current is what makes ReadHeader and Read report end of file.
                _current = null;
            }
        }

        private void InitializeNewHeader()
        {
            _current = new QUASADEXHeader();
            _current.Origin = this;
            _current.HeaderPosition = _readpos;
            _content = null;
        }

        private void FlushAccessor()
        {
            using (var flush = new FileFlushOperation())
            {
                flush.UseStream(_accessor);
                flush.Flush();
            }
        }


    }
}
