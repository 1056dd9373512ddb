/*
 * An immutable locator over a frozen segment map, with an optional content key and a list of
 * repositories whose first entry is the primary one. Reads are passed to the map. The encoded form
 * is built on first access by a LocatorSerializer that has no default repository, then cached.
 * Lazy's default mode runs that serialization once, even under concurrent access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common;
using Common.Segmentation;
using DORLERIA.Diagnostics;

namespace DORLERIA.Streams
{
    internal class StreamLocator4252 : IStreamLocator
    {
        private readonly Lazy<byte[]> _encodedata;
        private readonly IRepositoryLocator[] _repositories;
        private StreamLocator4252()
        {
            ID = ObjectIDFactory.Allocate();
            // This serializer has no default repository, so EncodedData keeps the locator's own
            // repository URI unless that URI is null or ".".
            _encodedata = new Lazy<byte[]>(()=>new LocatorSerializer().SerializeToArray(this));
        }
        private StreamLocator4252(IEnumerable<IRepositoryLocator> repositories, StreamSegmentMap map, byte[] contentkey = null, long? contentlength = null) : this()
        {
            if (null == map)                { throw new ArgumentNullException("map"); }
            // A null or unfrozen map is rejected here with an exception.
            if (!map.IsFrozen)              { throw new ArgumentException("E4300-15: stream-locator requires frozen segment-map."); }

            _repositories       = repositories?.ToArray() ?? new IRepositoryLocator[0];
            ContentKey          = contentkey;
            // Without an explicit length, the content ends at the map's Limit.
            ContentLength       = contentlength??map.Limit;
            Segments            = map;
        }

        // c'tors
        internal static IStreamLocator CreateLocator(StreamSegmentMap map, IEnumerable<IRepositoryLocator> repositories, byte[] contentkey = null, long? contentlength = null)
            => new StreamLocator4252(repositories, map, contentkey, contentlength);

        /// <summary>
        /// A null repository becomes an array holding null, so Repository then returns null.
        /// </summary>
        public static IStreamLocator CreateLocator(IRepositoryLocator repository, StreamSegmentMap map, byte[] contentkey = null, long? contentlength = null)
            => new StreamLocator4252(new[] { repository }, map, contentkey, contentlength);

        public int ID { get; }
        public byte[] ContentKey { get; }
        public long ContentLength { get; }
        public byte[] EncodedData => _encodedata.Value;
        /// <summary>
        /// True only when there is a content key and the map reports itself persistent.
        /// </summary>
        public bool IsPersistent => ContentKey!=null && Segments.IsPersistent;

        public IRepositoryLocator Repository => Repositories.FirstOrDefault();
        public IEnumerable<IRepositoryLocator> Repositories => _repositories;
        public StreamSegmentMap Segments { get; }


        public override string ToString() => $"StreamLocator({ID})";

        public string ToDebugString()
        {
            var text = new StringBuilder();

            text.Append($"StreamLocator({ID})");
            text.AppendLine();

            if (ContentKey!=null)
            {
                text.Append($" ContentKey:    {DigestFormatter.To20String(ContentKey)}");
                text.AppendLine();
            }

            text.Append($" ContentLength: {ContentLength} (0x{ContentLength:X})");
            text.AppendLine();

            if (Repository!=null) 
            {   text.Append($" RepositoryURI: {Repository.Location}");
                text.AppendLine();
            }

            text.AppendLine($" IsPersistent:  {IsPersistent}");
            // The map range is printed half-open, as [start..limit[.
            text.AppendLine($" SegmentMap:    [{Segments.Start:X6}..{Segments.Limit:X6}[ {Segments.SegmentCount} segments(s):");
            text.Append($"{Segments.ToDebugString()}");

            return text.ToString();
        }

        public IEnumerable<ReadInstruction<StreamSegment>> Read(long offset, long length) => Segments.Read(offset, length);
    }
}
