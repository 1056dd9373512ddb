/*
 * Splits a located stream into fragments no longer than MaximumFragmentLength and writes each one
 * through a RepositoryWriteStreamTask. A stack of segment lists keeps any list from growing past
 * MaximumNumberOfSegments. FragmentPush merges into the top list until it is full, then writes
 * that list as a serialized locator blocklet, pushes the blocklet's segment one level down and
 * starts a new top. Unwind then collapses the stack into one final segment list. The SHA-256 of
 * all fragment content becomes the overall digest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DORLERIA.Repositories;
using DORLERIA.Streams;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Caching;
using DORLERIA.Streams.Data;
using Common;
using Security.Streams;

namespace DORLERIA.Streams.IO.Write
{
    /// <summary>
    /// RepositoryWriteFragmentedTask writes a located stream to the repository in fragments
    /// bounded by the fragmentation parameters, and serializes the resulting segments into
    /// blocklets when their number exceeds the supported limit.
    /// </summary>
    class RepositoryWriteFragmentedTask : RepositoryWriteTask
    {
        #region Properties

        public long ContentLength => Locator.ContentLength;
        public IStreamLocator Locator { get; }

        protected StreamSegmentMap SourceMap => Locator.Segments;
        protected long MaximumFragmentLength => FP.MaximumFragmentLength;
        protected int MaximumNumberOfSegments => FP.MaximumNumberOfSegments;
        protected RepositoryWriter Parent { get; }
        protected SHA256DigestWriteStream Digestor { get; }
        protected FragmentationParameters FP { get; }

        #endregion Properties

        #region Construction

        public RepositoryWriteFragmentedTask(RepositoryWriter parent, IStreamLocator locator)
        {
            Parent = parent;
            Locator = locator;
            // It is fed every fragment's content in order, so its final digest covers the whole
            // stream.
            Digestor = new SHA256DigestWriteStream(null);
            FP = parent.FP;
        }

        #endregion Construction

        public override void Begin()
        {
            Task.Factory.StartNew(WorkAsync);
        }

        private async void WorkAsync()
        {
            long offset = 0;
            Exception error = null;
            var stack = new Stack<RepositoryWriteResult>();
            var bs = Parent.BindingSource;

            try
            {
                for (; offset < ContentLength;)
                {
                    // Example: ContentLength 10 and MaximumFragmentLength 4 give fragments at
                    // offsets 0, 4 and 8 with lengths 4, 4 and 2.
                    var fragmentlength = Math.Min(MaximumFragmentLength, ContentLength - offset);
                    var section = new StreamSection(offset, fragmentlength);
                    var map = new StreamSegmentMap(SourceMap, offset, section.Length);
                    RepositoryWriteResult result;
                    using (var saon = new DORLERIAStream(map, true, bs))
                    {
                        // The fragment stream is read twice, once to feed the overall digest and
                        // once by the write task, so it is rewound before each pass.
                        saon.Position = 0;
                        await saon.CopyToAsync(Digestor);
                        saon.Position = 0;
                        result = await CreateWriteStreamTask(saon, section, SegmentFormat.Zero).Start();
                    }
                    await FragmentPush(stack, result);
                    offset += section.Length;
                }
                await Unwind(stack); // unblock stack and compute final results
            }
            catch (Exception e) { error = e; }
            
            SetComplete(error);
        }

        private async Task Unwind(Stack<RepositoryWriteResult> stack)
        {
            IEnumerable<SegmentData> segments = null;
            // Works from the top level down. A level with more than one segment is written as a
            // blocklet, and that blocklet's segment is merged into the level below. A
            // single-segment level is merged down as it is. This repeats until the last level
            // supplies the result.
            while (0 < stack.Count) // reduce the stack (segment mapping is changed)
            {
                var top = stack.Pop();
                if (1 < top.Segments.Count)
                {
                    var block = await BlockWrite(top.Segments);
                    if (0 < stack.Count) // return to the stack
                        await FragmentPush(stack, block);
                    else
                    {
                        segments = block.Segments;
                        break;
                    }
                }
                else if (0 < stack.Count) // return to the stack
                    await FragmentPush(stack, top);
                else segments = top.Segments;
            }
            Result.Digest = Digestor.GetDigest();
            if (segments != null)
                Result.Segments.AddRange(segments);
        }

        private async Task FragmentPush(Stack<RepositoryWriteResult> stack, RepositoryWriteResult argument)
        {
			if (stack.Count == 0)
			{
                stack.Push(argument);
                return;
             }

            var top = stack.Peek();
            // Example with single-segment arguments and a limit of 3: the fourth push finds 3
            // segments, writes them as a blocklet, pushes the blocklet's segment to the level
            // below, and starts a new top holding the fourth segment.
            if (top.Segments.Count < MaximumNumberOfSegments)
                top.Segments.AddRange(argument.Segments); // merge required
            else // blocklet write required
            {
                stack.Pop(); // blocklet write
                var block = await BlockWrite(top.Segments);
                // The recursion may itself flush the level below, so levels form a tree of
                // blocklets; the argument is pushed only afterwards so that it becomes the new
                // top.
                await FragmentPush(stack, block); // recurse             
                stack.Push(argument); // push remainder on the stack
            }
        }

        /// <summary>
        /// Performs a serialized write of a blocklet.
        /// </summary>
        /// <param name="segments">The stream segments to be written</param>
        /// <returns>A serialized locator for the blocklet.</returns>
        private async Task<RepositoryWriteResult> BlockWrite(List<SegmentData> segments)
        {

            var ldata = new LocatorData();
            ldata.Segments = segments.ToArray();
            var first = ldata.Segments.First();
            var last = ldata.Segments.Last();
            // Offsets are rebased so the blocklet's locator is relative to its first segment,
            // while the section spans from start to the end of the last segment. Example: segments
            // at 100 (length 50) and 150 (length 30) become 0 and 50, with section offset 100 and
            // length 80.
            var start = first.FileOffset;
            var limit = last.FileOffset + last.FileLength;
            foreach (SegmentData segment in ldata.Segments)
                segment.FileOffset -= start;


            RepositoryWriteResult writeresult;
            using (var s = new CacheStream())
			{
                new LocatorSerializer().Serialize(ldata, s);
                s.Position = 0;

                var section = new StreamSection(start, limit - start);
                // The serialized locator is written like a fragment; the Check requires exactly
                // one resulting segment so that segment can stand for the whole list one level up.
                writeresult = await CreateWriteStreamTask(s, section, SegmentFormat.One).Start();
                Check(1 == writeresult.Segments.Count, "E4308-07: expected one segment.");
			}
            Trace(ShowIO, "M4315-01: R-WRITE block " + writeresult.Segments.FirstOrDefault()?.StreamKey?.To20String() + ":",
                ldata.ToDebugString(), writeresult.Segments.ToDebugString());
            return writeresult;
        }

        private RepositoryWriteTask CreateWriteStreamTask(Stream source, StreamSection section, SegmentFormat format)
        {
            return new RepositoryWriteStreamTask(Parent, source, section, format, Parent.Protection, Parent.Compression);
        }
    }
}
