/*
 * Collects a repository, content key, content length and segment placements, then turns them into
 * a stream locator through StreamLocator4252.CreateLocator. Each With method returns the builder
 * so calls can be chained. The locator is built once, on the first read of Result, which also
 * freezes Segments; values set after that are not reflected in Result.
 */
using System;

using DORLERIA.Repositories;
using DORLERIA.Streams.Caching;
using DORLERIA.Streams.Segments;

namespace DORLERIA.Streams
{
    public class LocatorBuilder
    {
        private readonly Lazy<IStreamLocator> _result;

        public byte[] ContentKey { get; private set; }
        public long? ContentLength { get; private set; }
        public IRepositoryLocator Repository { get; private set; }
        public IStreamLocator Result => _result.Value;
        public StreamSegmentMap Segments { get; }

        public LocatorBuilder()
        {
            // Deferred so that every With call made before Result is first read is included.
            _result = new Lazy<IStreamLocator>(ValidateResult);
            Segments = new StreamSegmentMap();
        }

        protected void Check(bool condition, string message = null)
        {
            if (condition) return;

            throw new ApplicationException(message ?? $"M4258-01: locator builder error.");
        }

        private IStreamLocator ValidateResult()
        {
            Segments.Freeze();
            return StreamLocator4252.CreateLocator(Repository, Segments, ContentKey, ContentLength);
        }

        public LocatorBuilder WithContentKey(byte[] contentkey)
        {
            ContentKey = StreamKeyManager.Intern(contentkey);
            return this;
        }
        public LocatorBuilder WithContentLength(long? contentlength = null)
        {
            ContentLength = contentlength;
            return this;
        }
        public LocatorBuilder WithRepository(IRepositoryLocator repository)
        {
            Repository = repository;
            return this;
        }
        /// <summary>
        /// Places the segment at stream offset 0 for its full StreamLength.
        /// </summary>
        public LocatorBuilder WithSegment(StreamSegment segment) => WithSegment(0, segment);
        public LocatorBuilder WithSegment(long offset, StreamSegment segment)
        {
            Segments.Write(offset, segment.StreamLength, 0, segment, 0);
            return this;
        }
        /// <summary>
        /// Uses the explicit length instead of the segment's own StreamLength.
        /// </summary>
        public LocatorBuilder WithSegment(long offset, long length, StreamSegment segment)
        {
            Segments.Write(offset, length, 0, segment, 0);
            return this;
        }
        public LocatorBuilder WithSegmentMap(StreamSegmentMap map)
        {
            Segments.Copy(map);
            return this;
        }
    }
}
