using System.Collections.Generic;
using System.Linq;
using Common;
using DORLERIA.Replication.Data;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.Segments;

namespace DORLERIA.Streams
{
    /// <summary>
    /// Lists the repository streams that the given locators rest on, each stream once, with the
    /// streams of the serialized locators they refer to.
    /// </summary>
    public class LocatorEnumerator
    {
        private readonly List<IStreamLocator> _locators = new List<IStreamLocator>();

        public LocatorEnumerator WithLocator(IStreamLocator locator)
        {
            _locators.Add(locator);
            return this;
        }

        public LocatorEnumerator WithLocators(IEnumerable<IStreamLocator> locators)
        {
            _locators.AddRange(locators);
            return this;
        }

        public IEnumerable<RepositoryStreamInfo> GetRepositoryStreams()
        {
            var result = new List<RepositoryStreamInfo>();
            var keys = new HashSet<byte[]>(ByteArrayComparer.Instance);
            foreach (var locator in _locators)
            {
                Expand(locator, result, keys);
            }
            return result;
        }

        public static StreamKeyCollection ExpandLocators(IEnumerable<StreamReplicationStatus> streams)
        {
            var streaminfos = new LocatorEnumerator().WithLocators(streams.Select(s => s.Locator)).GetRepositoryStreams();
            return new StreamKeyCollection { StreamKeys = streaminfos.Select(s => s.StreamKey).ToList() };
        }

        private void Expand(IStreamLocator locator, List<RepositoryStreamInfo> result, HashSet<byte[]> keys)
        {
            foreach (var segment in locator.Segments.Segments)
            {
                switch (segment)
                {
                    case RepositorySegment rs:
                        if (keys.Add(rs.StreamKey))
                        {
                            result.Add(new RepositoryStreamInfo(rs.StreamKey, rs.StreamLength));
                        }
                        if (rs.Format == SegmentFormat.LocatorData)
                        {
                            Expand(ReadLocator(rs), result, keys);
                        }
                        break;

                    case LocatorSegment ls:
                        Expand(ls.Locator, result, keys);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the serialized locator that the segment holds, as RepositoryReadLocatorTask does.
        /// </summary>
        private static IStreamLocator ReadLocator(StreamSegment segment)
        {
            var map = new StreamSegmentMap();
            map.Write(0, segment.ContentLength, 0, new ReformatSegment(segment, SegmentFormat.Zero), 0);

            using (var inner = new DORLERIAStream(map, true, null))
            {
                return new LocatorSerializer().Deserialize(inner);
            }
        }
    }
}
