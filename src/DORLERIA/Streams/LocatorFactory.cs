/*
 * Builds stream locators in several ways: from a readable, seekable stream hashed into a content
 * key, from a segment map, from serialized bytes, or from LocatorData. For LocatorData,
 * indirection levels are resolved by reading nested locators through read-only DORLERIAStream
 * instances. A deferred locator wraps another locator's encoded form as a single locator-format
 * segment. Segments without a repository URI fall back to the factory's repository, which defaults
 * to the lookup of ".". A second class picks a protecting stream by protection method.
 */
using System;
using System.Diagnostics;
using System.IO;

using DORLERIA.Repositories;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.Protection;
using DORLERIA.Streams.Segments;

using Common;

namespace DORLERIA.Streams
{
    /// <summary>
    /// LOCATOR FACTORY
    /// 
    /// * <see href="Anchor.LocatorFactories"/>
    /// </summary>
    public class LocatorFactory
    {
        public IRepositoryLocator Repository { get; }

        public LocatorFactory(IRepositoryLocator repository = null)
        {
            Repository = repository ?? RepositoryFactory.Lookup(".");
        }

        protected bool Verbose => false;

        protected void Trace(bool condition, string message, params object[] data)
        {
            if (!condition) return;

            Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }
        protected void Check(bool condition, string message = null)
        {
            if (condition) return;

            throw new ApplicationException(message ?? $"M4256-06: CHECK: [LocatorFactory].");
        }

        /// <summary>
        /// Create a locator based on the content read from another stream.
        /// </summary>
        public IStreamLocator Create(Stream source)
        {
            Check(source.CanSeek);
            Check(source.CanRead);

            long contentlength = source.Length;
            IStreamLocator locator;

            // The SHA-256 digest of the source becomes the content key. The whole source, from 0
            // to its length, becomes one raw StaticSegment.
            byte[] digest = source.ToSHA256();

            locator = new LocatorBuilder().WithSegment(new StaticSegment(source, 0, contentlength, SegmentFormat.Raw)).WithContentKey(digest).Result;

            return locator;
        }
        /// <summary>
        /// Create a locator with deferred location data.
        /// </summary>
        public IStreamLocator CreateDeferred(IStreamLocator argument, Func<long, bool> condition = null)
        {
            // The condition receives the encoded locator's length in bytes, and by default every
            // locator is deferred. Example: with len => len > 1024, locators that encode to 1024
            // bytes or fewer are returned unchanged.
            condition = condition ?? ((_) => true);

            IStreamLocator locator;

            if (condition(argument.EncodedData.LongLength))
            {
                // The new locator keeps the content key and length, but its single segment holds
                // the encoded locator bytes and covers 0 to ContentLength.
                StreamSegment segment = new BufferSegment(argument.EncodedData, SegmentFormat.Locator);

                locator = new LocatorBuilder().WithContentKey(argument.ContentKey).WithSegment(0, argument.ContentLength, segment).Result;

                Trace(Verbose, $"M4257-06: deferred locator created:", locator.ToDebugString(), argument.ToDebugString());
            }
            else locator = argument;

            return locator;
        }
        /// <summary>
        /// Load the content of the locator given as argument, as opposed to just constructing a locator.
        /// </summary>
        public IStreamLocator Load(LocatorData argument)
        {
            StreamSegmentMap map;
            IStreamLocator locator;

            // Each indirection level means the segments hold a serialized locator rather than
            // content. Example: at level 2 the loop builds a map and reads a locator from it, does
            // this once more, then builds the final map from the third data; the counter ends at
            // -1.
            int indirect = argument.IndirectionLevel;

            while (true)
            {
                map = CreateStreamMapFromLocatorData(argument);

                if (0 < indirect--)
                {
                    // Opened read-only because it only serves to deserialize the nested locator.
                    using (DORLERIAStream stream = new DORLERIAStream(map, forreadonly: true))
                    {
                        locator = new LocatorSerializer().Deserialize(stream);

                        argument = new LocatorSerializer().ConvertToLocatorData(locator);
                    }
                }
                else break;
            }

            // Uses the repository named by the last data read, falling back to the factory's own
            // when the URI is missing or the lookup returns null.
            IRepositoryLocator repository = GetRepositoryLocator(argument.RepositoryURI) ?? this.Repository;

            locator = StreamLocator4252.CreateLocator(repository, map, argument.ContentKey, argument.ContentLength);

            return locator;
        }
        /// <summary>
        /// Load using the serializer
        /// </summary>
        public IStreamLocator Load(byte[] encodedlocator)
        {
            return new LocatorSerializer().WithDefaultRepository(Repository).Deserialize(encodedlocator);
        }
        public IStreamLocator Create(StreamSegmentMap map, byte[] contentkey = null, long? contentlength = null)
        {
            if (!map.IsFrozen)
            {
                // Always freeze a copy of the allocation map we are given as argument, not our
                // current working allocation map.
                map = new StreamSegmentMap(map).Freeze();
            }

            // A map that is already frozen is passed on as it is.
            IStreamLocator locator = StreamLocator4252.CreateLocator(Repository, map, contentkey, contentlength);

            return locator;
        }
        /// <summary>
        /// A null URI yields the factory's repository. Callers also fall back to it when Lookup
        /// returns null.
        /// </summary>
        private IRepositoryLocator GetRepositoryLocator(string uri)
        {
            return (uri != null) ? RepositoryFactory.Lookup(uri) : Repository;
        }
        /// <summary>
        /// Each SegmentData becomes a RepositorySegment placed at its FileOffset for its
        /// FileLength. The map is frozen before it is returned.
        /// </summary>
        private StreamSegmentMap CreateStreamMapFromLocatorData(LocatorData argument)
        {
            var map = new StreamSegmentMap();

            foreach (SegmentData sd in argument.Segments)
            {
                IRepositoryLocator repository = GetRepositoryLocator(sd.RepositoryURI) ?? this.Repository;

                var segment = new RepositorySegment(repository, sd);

                map.Write(sd.FileOffset, sd.FileLength, 0, segment, 0);
            }

            map.Freeze();

            return map;
        }
    }

    internal class ProtectorFactory
    {
        // If the ProtectionParameters are supported, returns a protecting stream. Otherwise this
        // throws a NotSupportedException.
        public static ProtectStream Open(Stream basestream, ProtectionParameters pp, StreamRange range = null)
        {
            ProtectStream protector;

            switch (pp.Method)
            {
                // SP4253 is the only accepted method, and range is passed on unchanged.
                case ProtectionMethod.SP4253: protector = new SP4253(basestream, pp, range); break;
                default: throw new NotSupportedException();
            }

            return protector;
        }
    }
}
