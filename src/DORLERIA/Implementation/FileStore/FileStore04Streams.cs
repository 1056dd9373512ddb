/*
 * Adds a content-addressed stream repository on top of the store. Streams are keyed by their
 * SHA-256 digest: during loading, each `Signature` header is indexed in `_streams`, and `Put`
 * writes a source only when its digest is not yet known. `Get` and `Put` are queued on the state
 * machine and work only in `Connected`; in `Failed` they raise the stored failure. `Head` and the
 * digest listing read the index directly under `_streamslock`, outside the machine.
 */
namespace DORLERIA.Implementation.FileStore
    {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;

    using DORLERIA.Exceptions;

    using QUASADEX.Attributes;
    using QUASADEX.Serialization;

    using Common;
    using Common.Diagnostics;

    public abstract class FileStore04Streams
        : FileStore03Security, IStreamRepository
        {
        /// <summary>
        /// Maps a digest to the header of its stored content; the comparer makes keys match by byte
        /// content rather than by array reference.
        /// </summary>
        private readonly Dictionary<byte[], QUASADEXHeader> _streams;

        readonly object _streamslock = new object();
        public FileStore04Streams()
            {
            this._streams = new Dictionary<byte[], QUASADEXHeader>( new ByteArrayComparer() );

            this.AddHandler<PutEvent>( this.ProcessPut );
            this.AddHandler<GetEvent>( this.ProcessGet );
            }
        /// <summary>
        /// Checks the in-memory index only, so it answers in any state, including before loading
        /// has finished.
        /// </summary>
        public bool Head( byte[] digest, object p )
            {
            return this.ContainsStream( digest );
            }

        /// <summary>
        /// Queued and awaited, so the read runs on the machine; the result is null when the digest
        /// is unknown.
        /// </summary>
        public Stream Get( byte[] digest, object p = null )
            {
            return this.QueueEvent( new GetEvent(digest) ).WaitAndValidate().Result;
            }
        public byte[] Put( Stream stream, object p )
            {
            return this.QueueEvent( new PutEvent(stream) ).WaitAndValidate().Digest;
            }
          
        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while other streams are
        /// being added.
        /// </summary>
        public IEnumerable<byte[]> GetStreamDigests()
            {
            lock( this._streamslock )
                return this._streams.Keys.ToArray();
            }

        /// <summary>
        /// Claims `Signature` headers by reading their body and indexing them; every other kind
        /// falls through to the load layer's handling.
        /// </summary>
        protected override void ProcessHeader()
            {
            QUASADEXHeader header = this.Reader.Current;
            if( header.Kind == SyntaxIdentifier.Signature )
                {
                this.Reader.ReadComplete();
                this.AddStreamHeader( header );
                }
            else
                {
                base.ProcessHeader();
                }
            }

        private void ProcessPut( PutEvent e )
            {
            try
                {
                if( this.State is Connected )
                    {
                    this.PutWork( e );
                    }
                else if( this.State is Failed)
                    {
                    this.ThrowFailedError();
                    }
                else
                    {
                    throw new InvalidOperationException( "[" + this + "] cannot PUT in state [" + this.State+"].");
                    }

                e.Complete( null );
                }
            catch( Exception error )
                {
                e.Complete( error );
                }
            }

        private void ProcessGet( GetEvent e )
            {
            try
                {
                if( this.State is Connected )
                    {
                    e.Result = this.GetWork( e );
                    }
                else if( this.State is Failed)
                    {
                    this.ThrowFailedError();
                    }
                else
                    {
                    throw new InvalidOperationException( "E2490-25: ["+this+"] cannot PUT in state [" + this.State+"].");
                    }

                e.Complete( null );
                }
            catch( Exception error )
                {
                e.Complete( error );
                }
            }

        private Stream GetWork( GetEvent e )
            {
            QUASADEXHeader header;

            lock( this._streamslock )
                this._streams.TryGetValue( e.Digest, out header );

            MemoryStream result;
            if( header != null )
                {
                this.Trace( "read stream " + e.Digest.To20String() + " protection [" +this.Reader.Security+ "] " + header.ContentLength.ToString() + " bytes ..." );

                result = this.Reader.ReadContent( header );
                
                // Recomputes SHA-256 over the content that was read and rejects it if it differs
                // from the requested digest.
                if( 0 != new ByteArrayComparer().Compare( e.Digest, SHA256.Create().ComputeHash( result ) ) )
                    {
                    throw new FileStoreException( "E2024-07: file store [" + this+ "] content digest mismatch." );
                    }

                this.TraceRead( "Stream("+e.Digest.To7String()+")" );

                // Rewound so the caller reads from the start after hashing moved the position.
                result.Position = 0;
                }
            else
                {
                this.Warning( "W3637-21: file store [" + this+ "] stream " + e.Digest.To20String() + " was not found." );
                result = null;
                }

            return result;
            }

        /// <summary>
        /// Deduplicates by digest: the source is hashed from position 0 and written only when that
        /// digest is not yet stored; the digest is set on the event in both cases.
        /// </summary>
        private void PutWork( PutEvent e )
            {
            var s = e.Source;

            s.Position = 0;
            var digest = e.Digest = s.ToSHA256();
            s.Position = 0;

            if( !this.ContainsStream( digest ) )
                {
                s.Position = 0;
                this.Trace( "write stream " + digest.To20String() + " protection [" +this.Writer.Security+ "] " + s.Length.ToString() + " bytes ..." );

                // Written in order: the kind marker, the digest, then the content; the returned
                // header is indexed so the stream can be fetched without reloading.
                this.Writer.WriteKind( SyntaxIdentifier.Signature );
                this.Writer.WriteDigest( digest );
                var header = this.Writer.WriteContent( s );
                this.AddStreamHeader( header );

                this.TraceWrite( "Stream("+digest.To7String()+")" );
                }
            }

        private void AddStreamHeader( QUASADEXHeader header )
            {
            // Headers without a digest are ignored, and for a repeated digest the first header
            // stays in the index.
            lock( this._streamslock )
                if( header.Digest != null && !this._streams.ContainsKey( header.Digest ) )
                    {
                    this._streams.Add( header.Digest, header );
                    }
            }

        private bool ContainsStream( byte[] digest )
            {
            lock( this._streamslock )
                return this._streams.ContainsKey( digest );
            }

        }
    }
