/*
 * Records an existing repository segment as the write result for a stream section without reading
 * or copying any bytes, and completes as soon as it starts.
 */
using System.Linq;

using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.Segments;

using Common;
using Common.Stateful;

namespace DORLERIA.Streams.IO.Write 
{
    /// <summary>
    /// write segment task that writes a segment without data transformation.
    /// </summary>
    internal class RepositoryCloneTask : RepositoryWriteSectionTask 
    {
        public RepositoryCloneTask(
            StreamSection               section,
            long                        contentoffset,
            RepositorySegment           rseg
        ) : base(section,contentoffset) 
        {
            Segment = rseg;
        }

        public RepositorySegment Segment { get; }

        public override string ToDebugString(int depth = 0) 
            => $"{base.ToDebugString(depth)}\n{new {Section,Segment = Result.Segments.FirstOrDefault()}.ToDebugString()}";

        /// <summary>
        /// Adds exactly one segment entry and completes with no error in the same call, so the
        /// finished result holds a single segment.
        /// </summary>
        protected override void OnStart() 
        {
            Result.AddSegment(new SegmentData(Section,ContentOffset,Segment));
            SetComplete(null);
        }
    }
}
