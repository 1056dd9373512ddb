/*
 * Writes a stream locator's content into a repository and returns a persistent locator for it.
 * WriteAsync builds a write plan inside a RepositoryWriteContext, runs it, and loads a new locator
 * from the resulting segments, the input's content length and a content key. If no ancestor write
 * context asks for a segment map, the plan is one fragmented task over the whole locator.
 * Otherwise each read instruction becomes a task chosen by segment type, and Combine chains the
 * tasks into one composite. A result whose encoded form is too long for the repository, or which
 * has more than one segment, is wrapped as a deferred locator and written again by a recursive
 * WriteAsync.
 */
using DORLERIA.Streams;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Segmentation;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Caching;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.Locators;
using DORLERIA.Streams.LocalFiles;
using DORLERIA.Streams.Segments;
using DORLERIA.Streams.IO;
using DORLERIA.Streams.Digests;
using DORLERIA.Streams.IO.Write;
using DORLERIA.Streams.IO.Relays;
using DORLERIA.Diagnostics;
using DORLERIA.Streams.Compression;
using DORLERIA.Streams.IO.Contexts;

namespace DORLERIA.Repositories
{
    public class RepositoryWriter : Streams.Abstract.RepositoryIoBase, IRepositoryWriter
    {
        /// <summary>
        /// Gets a repository locator (if known) to supply repository settings for this operation.
        /// Null is fine, default context preferences are used.
        /// </summary>
        public IRepositoryBindingSource BindingSource { get; private set; }

        /// <summary>
        /// Gets the protection parameters if set.
        /// </summary>
        public ProtectionParameters Protection { get; private set; }

        /// <summary>
        /// Gets the desired compression method if set.
        /// </summary>
        public CompressionMethod Compression { get; private set; }

        /// <summary>
        /// Gets the maximum fragment length allowed by the repository.  This value is the largest
        /// segment length this repository supports.
        /// </summary>
        public long MaximumFragmentLength
        {
            // Goes through FP, so the limit is read from the IO context on every access rather
            // than fixed when the writer is created.
            get { return FP.MaximumFragmentLength; }
        }

        /// <summary>
        /// Gets the fragmentation parameters for this operation.
        /// </summary>
        internal FragmentationParameters FP
        {
            // Not cached: each access asks IoContext again, so the result depends on the context
            // active at the time of the call.
            get { return IoContext.GetFragmentationParameters(); }
        }

        protected bool UseSegmentMap
        {
            get
            {
                var rcl = IoContext.GetAncestors<RepositoryWriteContext>();
                // One ancestor write context with UseSegmentMap set is enough to switch BuildPlan
                // to the per-segment plan.
                return rcl.Any(e => e.UseSegmentMap);
            }
        }

        public RepositoryWriter()
        {
        }

        protected override bool Verbose
        {
            // Verbose output is on if the base class enables it or the writer trace flag is on.
            get { return base.Verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIARepositoryWriterTraceFlag)); }
        }

        protected bool ShowPlan
        {
            get { return ClassTrace.IsTraceEnabled(typeof(DORLERIARepositoryWriterDataTraceFlag)); }
        }

        protected bool ShowDeferring
        {
            get { return ShowIO; }
        }

        #region Interface IRepositoryWriter

        #region Fluent api

        /// <summary>
        /// Protection and Compression are handed to every RepositoryWriteStreamTask as it is
        /// created, so they must be set before Write or WriteAsync builds the plan.
        /// </summary>
        public RepositoryWriter WithProtection(ProtectionParameters argument)
        {
            this.Protection = argument;
            return this;
        }

        public RepositoryWriter WithCompression(CompressionMethod argument)
        {
            this.Compression = argument;
            return this;
        }

        public RepositoryWriter WithBindingSource(IRepositoryBindingSource rbs)
        {
            this.BindingSource = rbs;
            return this;
        }
        #endregion

        public IStreamLocator Write(IStreamLocator locator)
        {
            // Blocks on the async write; a failure surfaces wrapped in an AggregateException, as
            // Task.Result does.
            return WriteAsync(locator).Result;
        }

        /// <summary>
        /// Returns a canonical locator that was deferred if appropriate.
        /// </summary>
        /// <param name="locator"></param>
        /// <returns></returns>
        public async Task<IStreamLocator> WriteAsync(IStreamLocator locator)
        {
            RepositoryWriteTask plan;
            // The write context is open only while the plan is built; plan.Start runs after that
            // context has been disposed.
            using (new RepositoryWriteContext("WriteAsync", verbose: false))
            {
                plan = BuildPlan(locator);
            }
            Trace(ShowIO, "M4258-19: R-WRITE [" + locator + "] plan execute ...", locator.ToDebugString(), plan.ToDebugString());
            var writeresult = await plan.Start();

            Trace(ShowIO, "M4258-19: R-WRITE [" + locator + "] segments:", writeresult.Segments.ToDebugString());

            var ldata = new LocatorData();
            ldata.Segments = writeresult.Segments.ToArray();
            ldata.ContentLength = locator.ContentLength;
            // A content key already on the input locator is kept; otherwise it comes from the
            // write result's digest or single whole segment, and may be null.
            ldata.ContentKey = locator.ContentKey ?? DeriveContentKey(writeresult);
            var result = new LocatorFactory().Load(ldata);
            Trace(ShowIO, "M4258-15: R-WRITE [" + result + "] loaded:", result.ToDebugString());

            // The deferred wrapper is itself a locator, so it is written through WriteAsync again,
            // inside a verbose write context, and that call may defer once more.
            if (ShouldDeferLocator(result))
            {
                Trace(ShowDeferring, "M4258-15: R-WRITE locator deferring ...", result.ToDebugString());
                result = new LocatorFactory().CreateDeferred(result);
                Trace(ShowDeferring, "M4258-15: R-WRITE locator was deferred:", result.ToDebugString());
                using (new RepositoryWriteContext("RepositoryWriter.WriteDeferred", verbose: true))
                {
                    result = await WriteAsync(result);
                }
                Trace(ShowDeferring, "M4258-15: R-WRITE locator deferred:", result.ToDebugString());
            }

            // Whatever path was taken, the returned locator must report itself as persistent.
            Check(result.IsPersistent);

            return result;
        }

        internal FragmentationParameters GetFragmentationParameters()
        {
            return IoContext.GetFragmentationParameters();
        }

        #endregion
        private RepositoryWriteTask BuildPlan(IStreamLocator locator)
        {
            RepositoryWriteTask result;
            // The segment-map path reads the full range from 0 to ContentLength. With no content
            // key, a digest task over the whole stream is placed first; if no segment produced a
            // task, Combine returns the digest task alone.
            if (!UseSegmentMap)
            {
                result = BuildFragmentationPlan(locator);
            }
            else
            {
                result = BuildSegmentPlan(locator.Read(0, locator.ContentLength));

                if (locator.ContentKey == null)
                {
                    result = Combine(new RepositoryDigestTask(new DORLERIAStream(locator)), result);
                }
            }
            return result;
        }

        private RepositoryWriteTask BuildFragmentationPlan(IStreamLocator locator)
        {
            return new RepositoryWriteFragmentedTask(this, locator);
        }

        private RepositoryWriteTask BuildSegmentPlan(IEnumerable<ReadInstruction<StreamSegment>> list)
        {
            RepositoryWriteTask result = null;

            Trace(ShowPlan, "M4298-14: R-WRITE plan build...", list.ToDebugString());

            // Instructions with null content are skipped, so the result is null when no
            // instruction has content.
            foreach (var instruction in list)
            {
                var segment = instruction.Content;
                if (segment != null)
                {
                    // The section is the instruction's position in the file, and ContentOffset is
                    // where that range starts inside the segment.
                    var section = new StreamSection(instruction.FileOffset, instruction.Length);
                    Trace(ShowPlan, "M4298-13: R-WRITE read " + section + " " + segment.Format + " [" + segment + "]", instruction);

                    var task = BuildSegmentPlan(section, instruction.ContentOffset, instruction.Content);
                    result = Combine(result, task);
                }
            }
            Trace(ShowPlan, "M4298-14: R-WRITE plan built:", result.ToDebugString());
            return result;
        }

        private RepositoryWriteTask BuildSegmentPlan(StreamSection section, long contentoffset, StreamSegment content)
        {
            RepositoryWriteTask task = null;

            // LocatorSegment recurses into the referenced locator, RepositorySegment is cloned,
            // DirectStreamSegment is written or fragmented, and BufferSegment is written from a
            // cache stream. Null and NullSegment yield no task; any other type throws.
            var locs = content as LocatorSegment;
            if (locs != null)
            {
                task = CreateLocatorCopyTask(section, contentoffset, locs);
            }
            else
            {
                var repo = content as RepositorySegment;
                if (repo != null)
                {
                    task = new RepositoryCloneTask(section, contentoffset, repo);
                }
                else
                {
                    var stream = content as DirectStreamSegment;
                    if (stream != null)
                    {
                        task = CreateSegmentWriteTask(section, contentoffset, stream);
                    }
                    else
                    {
                        var bufferSection = content as BufferSegment;
                        if (bufferSection != null)
                        {
                            // Buffer segments are never split, so their stream length must be
                            // below the fragment limit.
                            Check(bufferSection.StreamLength < MaximumFragmentLength, "R4259-29: TODO: buffersegment fragmentation.");

                            CacheStream sectionstream;

                            // A Section-format buffer is read from the segment's own content range
                            // and ignores the instruction's offset. Other formats use the
                            // instruction's offset, and the section length must equal the
                            // segment's content length.
                            if (bufferSection.Format == SegmentFormat.Section)
                            {
                                sectionstream = CacheStreamManager.Instance.Allocate(bufferSection.Buffer, bufferSection.ContentOffset, bufferSection.ContentLength);
                            }
                            else
                            {
                                Check(section.Length == bufferSection.ContentLength);
                                sectionstream = CacheStreamManager.Instance.Allocate(bufferSection.Buffer, contentoffset, section.Length);
                            }
                            task = CreateStreamWriteTask(section, sectionstream, bufferSection);
                        }
                        else if (!(content is null) && !(content is NullSegment))
                        {
                            throw new NotSupportedException("E4258-10: segment [" + content?.ToString() + "] was not supported.");
                        }
                    }
                }
            }

            return task;
        }

        private RepositoryWriteTask CreateSegmentWriteTask(StreamSection section, long segmentoffset, DirectStreamSegment segment)
        {
            // underlying content is set relative offset and length

            // fragment handling required for segment :

            Stream sectionstream;
            RepositoryWriteTask result;

            // A section shorter than the fragment limit is written as a single task. A section at or
            // above the limit is split into fragments.
            long writelength = segment.Format == SegmentFormat.Section ? segment.ContentLength : section.Length;
            // With a limit of 4096, a 4095-byte section becomes one stream task, while a 4096-byte
            // section goes to CreateFragmentationTask.
            if (writelength < MaximumFragmentLength)
            {
                if (segment.Format == SegmentFormat.Section)
                {
                    sectionstream = segment.GetStream(segment.ContentOffset, segment.ContentLength);
                }
                else
                {
                    sectionstream = segment.GetStream(segmentoffset, section.Length);
                }
                result = CreateStreamWriteTask(section, sectionstream, segment);
            }
            else
            {
                result = CreateFragmentationTask(section, segmentoffset, segment);
            }

            return result;
        }

        private RepositoryWriteTask CreateStreamWriteTask(StreamSection section, Stream sectionstream, StreamSegment segment)
        {
            RepositoryWriteTask result =
                new RepositoryWriteStreamTask(this, sectionstream, section,
                    segment.Format, Protection, Compression);

            return result;
        }

        private RepositoryWriteTask CreateFragmentationTask(StreamSection section, long segmentoffset, DirectStreamSegment segment)
        {
            Stream sectionstream;
            long offset, span, limit, soffset;
            RepositoryWriteTask task = null;

            // For Section format, the segment's own content range replaces both the section and
            // the offset, so the fragments cover that range rather than the instruction's window.
            if (segment.Format == SegmentFormat.Section)
            {
                section = new StreamSection(segment.ContentOffset, segment.ContentLength);
                segmentoffset = segment.ContentOffset;
            }

            offset = section.Offset;
            limit = section.Limit;
            soffset = segmentoffset;
            // The segment's stream length must match the span being fragmented.
            Check(segment.StreamLength == (limit - offset));

            while (offset < limit)
            {
                // With a limit of 4096 and a section from 0 to 10000, the spans are 4096, 4096 and
                // 1808 at offsets 0, 4096 and 8192. soffset advances by the same amounts inside
                // the segment.
                span = Math.Min(MaximumFragmentLength, limit - offset);
                sectionstream = segment.GetStream(soffset, span);
                var sectiondesc = new StreamSection(offset, span);
                task = Combine(task,
                    new RepositoryWriteStreamTask(this,
                        sectionstream, sectiondesc, segment.Format,
                        Protection, Compression));
                offset = offset + span;
                soffset = soffset + span;
            }
            // After the fragment writes, a digest task over the whole range is appended, so a
            // composite write result can carry a digest for DeriveContentKey.
            task = Combine(task, new RepositoryDigestTask(segment.GetStream(segmentoffset, section.Length)));
            return task;
        }

        private RepositoryWriteTask CreateLocatorCopyTask(StreamSection section, long segofs, LocatorSegment lseg)
        {
            // locator content is entirely streambased
            long offset = segofs + lseg.StreamOffset;
            long length = section.Length;

            var copier = BuildSegmentPlan(lseg.Locator.Read(offset, length));
            Trace(ShowPlan, "M4298-15: R-WRITE copy [" + lseg + "] ...", section.ToDebugString(), copier.ToDebugString());
            return copier;
        }

        private RepositoryWriteTask Combine(RepositoryWriteTask a, RepositoryWriteTask b)
        {
            RepositoryWriteTask result;
            // Null acts as the identity. If a is already a composite, b is appended to it;
            // otherwise a new composite holds a then b. Left-folding therefore keeps one flat
            // composite in order, and a composite b is added as a single task.
            if ((a == null) && (b == null))
            {
                result = null;
            }
            else if (a == null)
            {
                result = b;
            }
            else if (b == null)
            {
                result = a;
            }
            else
            {
                var q = a as RepositoryWriteCompositeTask;
                if (q != null)
                {
                    result = q.WithTask(b);
                }
                else
                {
                    result = new RepositoryWriteCompositeTask().WithTask(a).WithTask(b);
                }
            }
            return result;
        }

        private bool ShouldDeferLocator(IStreamLocator locator)
        {
            bool result = false;
            // A locator without a repository is judged against the manager's "." entry. For a
            // RepositoryEntry the inline limit is 512, so 600 encoded bytes cause deferral.
            var repo = locator.Repository ?? Manager.GetRepositoryLocator(".");
            long thelen = locator.EncodedData.Length;
            if (repo.MaximumInlineContentLength < thelen)
            {
                result = true;
            }
            else if (1 < ((SegmentMap<StreamSegment>)locator.Segments).SegmentCount)
            {
                result = true;
            }
            return result;
        }

        private byte[] DeriveContentKey(RepositoryWriteResult writeresult)
        {
            SegmentData s;
            byte[] result;

            // A digest from the write plan takes priority. Next comes the key of a single
            // Whole-format segment; anything else logs a warning and yields null.
            if (writeresult.Digest != null)
            {
                result = writeresult.Digest;
            }
            else if (1 == writeresult.Segments.Count && (s = writeresult.Segments[0]) != null && s.Format == SegmentFormat.Whole)
            {
                result = s.ContentKey;
            }
            else
            {
                // content key could not be derived
                Warning(true, "W4258-21: unable to derive content-key from write-result:", writeresult.ToDebugString());
                result = null;
            }
            return result;
        }
    }
}
