/*
 * Converts stream locators to and from a compact binary form. Serializing first flattens a locator
 * into LocatorData: it reads the whole content range, turns each repository segment into a
 * SegmentData and recurses through nested locators. It then writes a version byte, a presence
 * bitmap and only the elements that are present. A repository URI equal to the enclosing scope's
 * repository is dropped, using a per-thread stack of serialization scopes. Deserializing buffers
 * the source into a seekable cache stream, reads the same bitmap-driven layout back, checks counts
 * and lengths, and passes the result to LocatorFactory with the default repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using DORLERIA.Diagnostics;
using DORLERIA.Streams.Serialization;
using DORLERIA.Streams.Segments;
using DORLERIA.Streams.Caching;
using DORLERIA.Streams.Data;
using DORLERIA.Streams;
using Common;
using Common.Segmentation;

namespace DORLERIA.Streams
{
    public class LocatorSerializer
    {
        #region Context

        /// <summary>
        /// A per-thread stack of scopes, each supplying the repository URI that may be left out of
        /// the output. Creating one makes it current and keeps the previous one as Parent; Dispose
        /// restores Parent. Scopes must therefore be disposed on the same thread in reverse order
        /// of creation, as the using blocks here do.
        /// </summary>
        protected abstract class SerializationContext : IDisposable
        {
            public virtual string RepositoryURI { get; }
            public SerializationContext Parent { get; }


            private static ThreadLocal<SerializationContext> _current = new ThreadLocal<SerializationContext>();

            /// <summary>
            /// Null when no scope is open on this thread.
            /// </summary>
            public static SerializationContext Current => _current.Value;

            public SerializationContext()
            {
                this.Parent = _current.Value;
                _current.Value = this;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                _current.Value = this.Parent;
            }
        }

        /// <summary>
        /// Reads the serializer's DefaultRepository at each access, so the URI is null while no
        /// default repository is set.
        /// </summary>
        private class DefaultSerializationContext : SerializationContext
        {
            protected LocatorSerializer Serializer { get; }

            public DefaultSerializationContext(LocatorSerializer serializer)
            {
                Serializer = serializer;
            }

            public override string RepositoryURI => Serializer.DefaultRepository?.Location;
        }

        /// <summary>
        /// Scope with a fixed URI, used for the repository of the locator being converted.
        /// </summary>
        private class RepositorySerializationContent : SerializationContext
        {
            public RepositorySerializationContent(string repositoryuri)
            {
                RepositoryURI = repositoryuri;
            }

            public override string RepositoryURI { get; }
        }

        protected SerializationContext Context => SerializationContext.Current;

        #endregion

        public LocatorSerializer() { }

        /// <summary>
        /// Enum.GetValues returns the codes sorted by numeric value, and caching them avoids
        /// reflection for every segment. The writer and the reader both walk codes in this order,
        /// which fixes the order of fields on the wire.
        /// </summary>
        private static readonly Lazy<SegmentCode[]> _segmentcodes = new Lazy<SegmentCode[]>(() => Enum.GetValues(typeof(SegmentCode)).Cast<SegmentCode>().ToArray());

        public bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIAStreamLocatorSerializationTraceFlag));

        /// <summary>
        /// Calls, including evaluation of their arguments, are compiled away unless the VERBOSE
        /// symbol is defined where they are made.
        /// </summary>
        [Conditional("VERBOSE")]
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
                Log.Create(LogSeverity.Information)
                   .WithHeader("[{0,-30}] {1}", this, message)
                   .WithData(data)
                   .Submit();
        }

        /// <summary>
        /// A failed check throws ApplicationException with the given message or a generic one.
        /// </summary>
        protected void Check(bool condition, string message=null)
        {
            if (!condition)
                throw new ApplicationException(message ?? "M4256-03: CHECK: [LocatorSerializer].");
        }

        public IRepositoryLocator DefaultRepository { get; private set; }

        private static SegmentCode[] SegmentCodes => _segmentcodes.Value;

        /// <summary>
        /// Returns this instance so setup can be chained. The repository is used to shorten URIs
        /// during conversion and to load deserialized locators.
        /// </summary>
        public LocatorSerializer WithDefaultRepository(IRepositoryLocator repository)
        {
            DefaultRepository = repository;
            return this;
        }

        public void Serialize(IStreamLocator locator, Stream destination)
        {
            var ldata = ConvertToLocatorData(locator);
            SerializeLocatorData(ldata, destination);
        }

        public void Serialize(LocatorData data, Stream destination)
            => SerializeLocatorData(data, destination);

        public byte[] SerializeToArray(IStreamLocator locator)
        {
            // Serializes into a pooled cache stream and copies the bytes out as a new array before
            // the stream is released.
            using (var cache = CacheStreamManager.Instance.Allocate())
            {
                Serialize(locator, cache);
                return cache.ToArray();
            }
        }

        public IStreamLocator Deserialize(Stream source)
        {
            var ldata = DeserializeLocatorData(source);

            // If the bitmap lacks the segment map, Segments stays null and the input is rejected
            // here, before loading.
            Check(ldata.Segments!=null, null);
            var locator = new LocatorFactory(DefaultRepository).Load(ldata);
            return locator;
        }

        public IStreamLocator Deserialize(byte[] source)
        {
            using (var stream = new MemoryStream(source))
                return Deserialize(stream);
        }

        public LocatorData DeserializeLocatorData(Stream source)
        {
            // The source is copied whole into a cache stream first. The reader then works on a
            // seekable stream, whose length lets ReadBuffer and the segment-count check limit
            // reads to the remaining bytes. The source is read to its end even if fewer bytes are
            // needed.
            using (var cache = CacheStreamManager.Instance.Allocate())
            using (var reader = new SerializationReader(cache))
            {
                source.CopyTo(cache);
                cache.Position = 0;

                return DeserializeLocatorData(reader);
            }
        }

        /// <summary>
        /// Gets the length by serializing completely and measuring, so it costs as much as
        /// Serialize.
        /// </summary>
        public int GetSerializedLength(IStreamLocator locator)
        {
            using (var cache = CacheStreamManager.Instance.Allocate())
            {
                Serialize(locator, cache);
                Check(cache.Length < int.MaxValue);
                return (int)cache.Length;
            }
        }

        public LocatorData ConvertToLocatorData(IStreamLocator locator)
        {
            var ContentLength = locator.ContentLength;
            // This scope drops the locator's own repository URI when it matches DefaultRepository.
            using (new DefaultSerializationContext(this))
            {
                var ldata = new LocatorData();

                ldata.RepositoryURI = GetEffectiveRepositoryURI(locator.Repository?.Location);
                ldata.ContentKey = locator.ContentKey;
                ldata.ContentLength = ContentLength;
                // Within this scope, segment URIs equal to the locator's repository are dropped.
                // ToArray must run inside the using block: SelectMany and ConvertSegment are lazy,
                // and enumerating them after Dispose would compare against another scope or none.
                using (new RepositorySerializationContent(locator.Repository?.Location))
                    ldata.Segments = locator.Read(0, ContentLength)
                                            .SelectMany(ri => ConvertSegment(ri))
                                            .ToArray();

                return ldata;
            }
        }


        /// <summary>
        /// Returns null for a URI that adds nothing, meaning one equal to the current scope's URI
        /// or ".". With scope URI "repoA", both "repoA" and "." become null, while "repoB" is kept.
        /// It reads Context, so a scope must be open.
        /// </summary>
        private string GetEffectiveRepositoryURI(string argument)
        {
            return argument == Context.RepositoryURI || "." == argument ? null : argument;
        }

        /// <summary>
        /// Flattens one read instruction into zero or more SegmentData. A gap with no content
        /// yields nothing, and a repository segment yields itself. A locator segment is expanded
        /// recursively into the nested locator's segments. Any other segment type throws
        /// NotSupportedException.
        /// </summary>
        private IEnumerable<SegmentData> ConvertSegment(ReadInstruction<StreamSegment> ri)
        {
            if (ri.Content==null)
                // nop
                yield break;

            if (ri.Content is RepositorySegment)
            {
                var sdata = new SegmentData(ri);
                sdata.RepositoryURI = GetEffectiveRepositoryURI(sdata.RepositoryURI);
        
                yield return sdata;
                yield break;
            }
            
            var content = ri.Content;

            if (content is LocatorSegment lseg)
            {
                // Reads only the part of the nested locator that the outer instruction covers:
                // ri.Length bytes starting at ri.ContentOffset.
                foreach (var ri2 in lseg.Locator.Read(ri.ContentOffset, ri.Length))
                {
                    // Moves nested file offsets into the outer file's coordinates: an outer
                    // instruction at 0x1000 and a nested one at 0x10 give 0x1010. Nested segments
                    // are still shortened against the outer locator's repository scope.
                    ri2.FileOffset = ri.FileOffset + ri2.FileOffset;

                    foreach (var seg in ConvertSegment(ri2))
                        yield return seg;
                }

                yield break;
            }

            throw new NotSupportedException($"E4256-02: serializer segment [{ri.Content}] was not supported.");
        }

        /// <summary>
        /// The writer leaves the destination open, and disposing it flushes buffered output.
        /// </summary>
        private void SerializeLocatorData(LocatorData locator, Stream destination)
        {
            using (var writer = new SerializationWriter(destination))
            {
                SerializeLocatorData(writer, locator);
            }
        }

        /// <summary>
        /// Layout is a version byte, the length-prefixed element bitmap, then each present element
        /// in ascending ElementCode value. Absent elements are not written: a zero ContentLength, a
        /// null ContentKey, and a null or "." RepositoryURI all read back as whatever new
        /// LocatorData() holds. The segment map is always written, as a count followed by each
        /// segment.
        /// </summary>
        private void SerializeLocatorData(SerializationWriter writer, LocatorData locator)
        {
            var bitmap = new ElementBitmap();

            writer.Write((byte)1);      // format version

            bitmap[ElementCode.ContentKey]      = locator.ContentKey != null;
            bitmap[ElementCode.ContentLength]   = 0 < locator.ContentLength;
            bitmap[ElementCode.RepositoryURI]   = (locator.RepositoryURI!=null && locator.RepositoryURI!=".");
            bitmap[ElementCode.SegmentMap]      = true;

            writer.WriteBuffer(bitmap.GetBytes());

            foreach (var code in Enum.GetValues(typeof(ElementCode))
                                    .Cast<ElementCode>()
                                    .Where(e => bitmap[e]))
            {
                switch (code)
                {
                    case ElementCode.ContentKey:
                        writer.WriteBuffer(locator.ContentKey);
                        break;

                    case ElementCode.ContentLength:
                        writer.WriteVarInteger(locator.ContentLength);
                        break;

                    case ElementCode.RepositoryURI:
                        writer.Write(locator.RepositoryURI);
                        break;

                    case ElementCode.SegmentMap:
                        writer.WriteVarInteger(locator.Segments.Length);    // count of SegmentData's

                        foreach (var segment in locator.Segments)
                            SerializeSegmentData(writer, segment);

                        break;

                    default:
                        throw new NotSupportedException($"E4256-18: element [{code}] was not supported.");
                }
            }
        }

        private LocatorData DeserializeLocatorData(SerializationReader reader)
        {
            // Nested locators make locator and segment reading mutually recursive. This call
            // throws InsufficientExecutionStackException on deeply nested input before the
            // thread's stack overflows.
            RuntimeHelpers.EnsureSufficientExecutionStack();

            Check(1 == reader.ReadByte(), "E4256-04: incompatible locator format version.");

            var locator = new LocatorData();
            // The bitmap decides which elements follow, and they are read in the same ascending
            // ElementCode order the writer used.
            var bitmap = new ElementBitmap(reader.ReadBuffer());

            foreach (var code in Enum.GetValues(typeof(ElementCode))
                                    .Cast<ElementCode>()
                                    .Where(e => bitmap[e]))
            {
                switch (code)
                {
                    case ElementCode.ContentKey:
                        locator.ContentKey = reader.ReadBuffer();
                        break;

                    case ElementCode.ContentLength:
                        locator.ContentLength = reader.ReadVarInteger();
                        break;

                    case ElementCode.RepositoryURI:
                        locator.RepositoryURI = reader.ReadString();
                        break;

                    case ElementCode.SegmentMap:
                        var count = reader.ReadVarInteger();  // number of SegmentData's
                        // Every segment takes at least one byte on the wire, the length prefix of
                        // its bitmap. On a seekable stream, a count above the remaining byte count
                        // therefore cannot be valid and is rejected before any array is built.
                        Check(0 <= count && (!reader.BaseStream.CanSeek || count <= reader.BaseStream.Length - reader.BaseStream.Position));
                        var length = (int)count;

                        locator.Segments = Enumerable.Range(0, length)
                                                    .Select(_ => DeserializeSegmentData(reader))
                                                    .ToArray();
                        break;

                    default:
                        throw new NotSupportedException($"E4262-39: element [{code}] was not supported.");
                }
            }

            // A locator that claims content must describe it with at least one segment;
            // zero-length content may have none.
            Check(locator.ContentLength==0 || 0 < (locator.Segments?.Length??0), "E4256-15: non-empty segment list required.");

            return locator;
        }

        /// <summary>
        /// Writes one segment as a length-prefixed bitmap followed by its present fields in
        /// ascending SegmentCode order. Numbers are written only when greater than zero, keys and
        /// the URI only when non-null, compression and protection only when not None, and Format
        /// only when not Inline. An absent field reads back as whatever new SegmentData() holds.
        /// </summary>
        private void SerializeSegmentData(SerializationWriter writer, SegmentData segment)
        {
            var bitmap = new SegmentBitmap();

            // A zero ContentLength is logged at debug level for any format. For an Inline segment,
            // FileLength is used as ContentLength instead.
            if (segment.ContentLength == 0)
            {
                Log.CreateDebug()
                    .WithHeader($"M4301-01: ContentLength = 0 (Format = {segment.Format}):")
                    .WithFormattedData(segment)
                    .Submit();
                if (segment.Format == SegmentFormat.Inline)
                {
                    // patch
                    segment.ContentLength = segment.FileLength;
                }
            }

            bitmap[SegmentCode.FileLength]          = 0 < segment.FileLength;
            bitmap[SegmentCode.FileOffset]          = 0 < segment.FileOffset;
            bitmap[SegmentCode.ContentKey]          = segment.ContentKey!=null;
            bitmap[SegmentCode.ContentOffset]       = 0 < segment.ContentOffset;
            bitmap[SegmentCode.ContentLength]       = 0 < segment.ContentLength;
            bitmap[SegmentCode.StreamOffset]        = 0 < segment.StreamOffset;
            bitmap[SegmentCode.StreamLength]        = 0 < segment.StreamLength;
            bitmap[SegmentCode.StreamKey]           = segment.StreamKey!=null;
            bitmap[SegmentCode.CompressionMethod]   = CompressionMethod.None!=segment.Compression;
            bitmap[SegmentCode.ProtectionMethod]   = ProtectionMethod.None != segment.Protection;
            bitmap[SegmentCode.RepositoryURI]       = segment.RepositoryURI!=null;
            bitmap[SegmentCode.Locator]             = segment.Locator!=null;
            bitmap[SegmentCode.Format]              = SegmentFormat.Inline != segment.Format;

            writer.WriteBuffer(bitmap.GetBytes());

            foreach (var code in Enum.GetValues(typeof(SegmentCode))
                                    .Cast<SegmentCode>()
                                    .Where(e => bitmap[e]))
            {
                switch (code)
                {
                    case SegmentCode.Format:            writer.WriteVarInteger((int)segment.Format);    break;
                    case SegmentCode.FileOffset:        writer.WriteVarInteger(segment.FileOffset);     break;
                    case SegmentCode.FileLength:        writer.WriteVarInteger(segment.FileLength);     break;
                    case SegmentCode.ContentKey:        writer.WriteBuffer(segment.ContentKey);         break;
                    case SegmentCode.ContentOffset:     writer.WriteVarInteger(segment.ContentOffset);  break;
                    case SegmentCode.ContentLength:     writer.WriteVarInteger(segment.ContentLength);  break;
                    case SegmentCode.StreamOffset:      writer.WriteVarInteger(segment.StreamOffset);   break;
                    case SegmentCode.StreamLength:      writer.WriteVarInteger(segment.StreamLength);   break;
                    case SegmentCode.StreamKey:         writer.WriteBuffer(segment.StreamKey);          break;
                    case SegmentCode.CompressionMethod: writer.WriteVarInteger((int)segment.Compression); break;
                    case SegmentCode.ProtectionMethod:  writer.WriteVarInteger((int)segment.Protection); break;
                    case SegmentCode.RepositoryURI:     writer.Write(segment.RepositoryURI);            break;
                    // A nested locator is written as a full LocatorData, with its own version byte
                    // and bitmap.
                    case SegmentCode.Locator:           SerializeLocatorData(writer, segment.Locator); break;
                    default: throw new NotSupportedException($"E4259-30: segment element {code} was not supported.");
                }
            }
        }

        /// <summary>
        /// Reads the layout SerializeSegmentData writes. Enum numbers read from the stream are cast
        /// without range checks, so unknown values pass through as undefined enum values.
        /// </summary>
        private SegmentData DeserializeSegmentData(SerializationReader reader)
        {
            var segment = new SegmentData();
            var bitmap = new SegmentBitmap(reader.ReadBuffer());

            foreach (var code in SegmentCodes.Where(e => bitmap[e]))
            {
                switch (code)
                {
                    case SegmentCode.FileLength:        segment.FileLength = reader.ReadVarInteger();   break;
                    case SegmentCode.Format:            segment.Format = (SegmentFormat)(int)reader.ReadVarInteger(); break;
                    case SegmentCode.FileOffset:        segment.FileOffset = reader.ReadVarInteger();   break;
                    case SegmentCode.ContentKey:        segment.ContentKey = reader.ReadBuffer();       break;
                    case SegmentCode.ContentOffset:     segment.ContentOffset = reader.ReadVarInteger();break;
                    case SegmentCode.ContentLength:     segment.ContentLength = reader.ReadVarInteger();break;
                    case SegmentCode.StreamOffset:      segment.StreamOffset = reader.ReadVarInteger(); break;
                    case SegmentCode.StreamLength:      segment.StreamLength = reader.ReadVarInteger(); break;
                    case SegmentCode.StreamKey:         segment.StreamKey = reader.ReadBuffer();        break;
                    case SegmentCode.CompressionMethod: segment.Compression = (CompressionMethod)(int)reader.ReadVarInteger(); break;
                    case SegmentCode.ProtectionMethod:  segment.Protection = (ProtectionMethod)(int)reader.ReadVarInteger(); break;
                    case SegmentCode.RepositoryURI:     segment.RepositoryURI = reader.ReadString();    break;
                    case SegmentCode.Locator:           segment.Locator = DeserializeLocatorData(reader); break;

                    default:
                        throw new NotSupportedException($"E4256-17: segment element [{code}] was not supported.");
                }
            }

            return segment;
        }
    }
}
