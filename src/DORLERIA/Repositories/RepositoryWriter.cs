using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DORLERIA.Diagnostics;
using DORLERIA.Streams;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Caching;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.IO;
using DORLERIA.Streams.IO.Contexts;
using DORLERIA.Streams.IO.Write;
using DORLERIA.Streams.Segments;
using Common;
using Common.Segmentation;

namespace DORLERIA.Repositories
{
	// 4130-01: RepositoryWriter ...
	public class RepositoryWriter : RepositoryIoBase, IRepositoryWriter
	{
		/// <summary>
		/// Gets the repository-binding-source instance that provides streams.
		/// </summary>
		public IRepositoryBindingSource BindingSource { get; private set; }

		/// <summary>
		/// Gets the protection parameters to be used for all content writes.
		/// </summary>
		public ProtectionParameters Protection { get; private set; }

		/// <summary>
		/// Gets the compression to be used for all content writes.
		/// </summary>
		public CompressionMethod Compression { get; private set; }

		/// <summary>
		/// Gets the maximum fragment size to use for writes.
		/// </summary>
		public long MaximumFragmentLength { get { return FP.MaximumFragmentLength; } }

		// 4173-08: WrapChunk may not exceed this ...
		internal FragmentationParameters FP { get { return IoContext.GetFragmentationParameters(); } }

		// 4401-01: "true" if the write process should use segmentmaps ...
		protected bool UseSegmentMap { get { return IoContext.GetAncestors<RepositoryWriteContext>().Any(e => e.UseSegmentMap); } }

		public RepositoryWriter()
		{
		}

		// 4365-11..
		protected override bool Verbose { get { return base.Verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIARepositoryWriterTraceFlag)); } }

		// 4365-21..
		protected bool ShowPlan { get { return ClassTrace.IsTraceEnabled(typeof(DORLERIARepositoryWriterDataTraceFlag)); } }

		protected bool ShowDeferring { get { return ShowIO; } }

		// 4125-31: WithProtection ...
		public RepositoryWriter WithProtection(ProtectionParameters argument)
		{
			Protection = argument;

			return this;
		}

		// 4125-21: WithCompression ...
		public RepositoryWriter WithCompression(CompressionMethod argument)
		{
			Compression = argument;

			return this;
		}

		// 4145-19: WithBindingSource ...
		public RepositoryWriter WithBindingSource(IRepositoryBindingSource rbs)
		{
			BindingSource = rbs;

			return this;
		}

		// 4145-14: Write ...
		public IStreamLocator Write(IStreamLocator locator)
		{
			// Blocks the caller until the whole asynchronous write, including any recursive
			// deferred write, has finished; a failure surfaces wrapped in an AggregateException
			// from Result.
			return WriteAsync(locator).Result;
		}

		// 4320-13: WriteAsync
		public async Task<IStreamLocator> WriteAsync(IStreamLocator locator)
		{
			// 4371-07: Build the execution-plan ...
			RepositoryWriteTask plan;

			// The plan is built inside its own write context, which is disposed before the plan
			// starts, so that context is in effect for planning only and not for execution.
			using (var c = new RepositoryWriteContext("WriteAsync", false))
			{
				plan = BuildPlan(locator);
			}

			Trace(ShowIO, "M4258-19: R-WRITE [" + locator?.ToString() + "] plan execute ...", 
				locator.ToDebugString(), plan?.ToDebugString(0));

			// 4161-01: Write the stream into elements in the repository ...
			var writeresult = plan == null ? new RepositoryWriteResult() : await plan.Start();

			Trace(ShowIO, "M4258-19: R-WRITE [" + locator?.ToString() + "] segments:",
				writeresult.Segments.ToDebugString());

			// 4236-02: Create the new locator ...
			var ldata = new LocatorData();
			ldata.Segments = writeresult.Segments.ToArray();
			ldata.ContentLength = locator.ContentLength;
			// A key supplied by the caller wins; otherwise it comes from the write result's digest
			// or single content segment, and it can still end up null.
			ldata.ContentKey = locator.ContentKey ?? DeriveContentKey(writeresult);

			// NOTE: We have to load the new locator, rather than creat it, cause we have to
			// resolve the repository's-uri into a locator...
			IStreamLocator nloc = new LocatorFactory(null).Load(ldata);

			Trace(ShowIO, "M4258-15: R-WRITE [" + nloc?.ToString() + "] loaded:", nloc.ToDebugString());
			
			// Deferral is decided on the loaded locator's encoded size and segment count, not on
			// the content length.
			if (ShouldDeferLocator(nloc))
			{
				// 4326-27: The defer will wrap the locator with an outer locator (with most of the same values)
				// that defers it's segmentdata to another file ...
				Trace(ShowDeferring, "M4258-15: R-WRITE locator deferring ...", nloc.ToDebugString());

				// The deferred wrapper is itself written through a recursive WriteAsync under a
				// context flagged true; the result replaces nloc, so the caller gets the outer
				// locator.
				nloc = new LocatorFactory(null).CreateDeferred(nloc, null);

				Trace(ShowDeferring, "M4258-15: R-WRITE locator was deferred:", nloc.ToDebugString());

				using (new RepositoryWriteContext("RepositoryWriter.WriteDeferred", true))
				{
					// NOTE: We write the deferred-locator into a new stream, replacing
					// the local return; this stream well be much smaller than even the
					// smallest segmentdata, so the (recursive) write process should be
					// quick ...
					nloc = await WriteAsync(nloc);
				}

				Trace(ShowDeferring, "M4258-15: R-WRITE locator deferred:", nloc.ToDebugString());
			}

			// Every path, deferred or not, must end with a persistent locator.
			Check(nloc.IsPersistent);
			
			return nloc;
		}

		internal FragmentationParameters GetFragmentationParameters()
		{
			return IoContext.GetFragmentationParameters();
		}

		private RepositoryWriteTask BuildPlan(IStreamLocator locator)
		{
			RepositoryWriteTask task;

			// Without a segment map the whole locator goes to one fragmented-write task, and no
			// digest task is added here.
			if (!UseSegmentMap)
			{
				task = BuildFragmentationPlan(locator);
			}
			else
			{
				// 4258-36: Build the plan to write the full locator's stream...
				task = BuildSegmentPlan(locator.Read(0, locator.ContentLength));

				// A digest task is combined ahead of the segment writes only when the locator has
				// no content key, so DeriveContentKey can use its result.
				if (locator.ContentKey == null)
				{
					var t = new RepositoryDigestTask(new DORLERIAStream(locator, true, null));

					task = Combine(t, task);
				}
			}

			return task;
		}

		private RepositoryWriteTask BuildFragmentationPlan(IStreamLocator locator)
		{
			var task = new RepositoryWriteFragmentedTask(this, locator);

			return task;
		}

		/// <summary>
		/// Returns null when every read yields a null segment, so callers must allow an empty plan.
		/// </summary>
		private RepositoryWriteTask BuildSegmentPlan(IEnumerable<ReadInstruction<StreamSegment>> list)
		{
			RepositoryWriteTask task = null;
			
			Trace(ShowPlan, "M4298-14: R-WRITE plan build...", list.ToDebugString());

			foreach (var read in list)
			{
				var segment = read.Content;
				
				if (segment != null)
				{
					// 4235-33: We must copy the file-reference from the file-offset to each of the segments we find
					// in it.  Real segment are offset based on the locator's segment not the head of the file they
					// come from; thus we need the original offset copied (i.e., the res.Offset values)...
					// 4123-01: 'section' captures the file-offset *and* length as specified ...
					var section = new StreamSection(read.FileOffset, read.Length);

					Trace(ShowPlan, "M4298-13: R-WRITE read " + section + " " + segment.Format + " [" + segment + "]", read);

					RepositoryWriteTask step = BuildSegmentPlan(section, read.ContentOffset, read.Content);

					task = Combine(task, step);
				}
				else
				{
					// 4375-11: If this segment was null, we don't need to produce any
					// task to write it ...
				}
			}

			Trace(ShowPlan, "M4298-14: R-WRITE plan built:", task?.ToDebugString(0));
			
			return task;
		}

		/// <summary>
		/// Returns null for null or NullSegment content; any other unknown segment type throws
		/// NotSupportedException.
		/// </summary>
		private RepositoryWriteTask BuildSegmentPlan(StreamSection section, long contentoffset, StreamSegment content)
		{
			RepositoryWriteTask task = null;
			
			/* 
			 * LocatorSegments allow re-allocation of locators in segment-maps from 
			 * local-memory to elements in repositories ...
			 */
			if (content is LocatorSegment locsegment)
			{
				task = CreateLocatorCopyTask(section, contentoffset, locsegment);
			}
			else if (content is RepositorySegment repsegment)
			{
				task = new RepositoryCloneTask(section, contentoffset, repsegment);
			}
			else if (content is DirectStreamSegment dseg)
			{
				task = CreateSegmentWriteTask(section, contentoffset, dseg);
			}
			else if (content is BufferSegment bufseg)
			{
				// Buffer segments are never fragmented, so they must be strictly smaller than the
				// maximum fragment length.
				Check(bufseg.StreamLength < MaximumFragmentLength, "R4259-29: TODO: buffersegment fragmentation.");
				
				CacheStream stream;

				// 4278-21: Users may supply locator-registers (e.g., the map for a locator-stream) as a buffer-segment,
				// if so, the offset-length is different from the buffer-length; otherwise they are the same
				if (bufseg.Format == SegmentFormat.LocatorData)
				{
					// Locator-data buffers are cached by their own content range, ignoring the
					// read section's offset and length.
					stream = CacheStreamManager.Instance.Allocate(bufseg.Buffer, bufseg.ContentOffset, bufseg.ContentLength);
				}
				else
				{
					// NOTE: the length of section may be different from bufseg's content-length, due to the segment-map
					// calculus of file and stream offsets; thus we want the original 'contentoffset', and the new
					// 'section.Length' as the requested length ...
					Check(section.Length <= bufseg.ContentLength);
					stream = CacheStreamManager.Instance.Allocate(bufseg.Buffer, contentoffset, section.Length);
				}

				task = CreateStreamWriteTask(section, stream, bufseg);
			}
			else if(null == content || content is NullSegment)
			{
				// 4423-12: We don't need to actually do anything with nulls; this is just a no-op;
				// mostly used for validation on reads; this doesn't actually update the locator...
			}
			else throw new NotSupportedException("E4258-10: segment ["+content+"] was not supported.");
			
			return task;
		}

		// 4508-06: Converts a segment into a StreamSegment operation ...
		private RepositoryWriteTask CreateSegmentWriteTask(StreamSection section, long segmentoffset, DirectStreamSegment segment)
		{
			RepositoryWriteTask task;

			// 4367-17: Don't require a stream till the task executes ...
			long writelength = segment.Format == SegmentFormat.LocatorData ? segment.ContentLength : section.Length;
			if (writelength < MaximumFragmentLength)
			{				
				Stream stream;

				if (segment.Format == SegmentFormat.LocatorData)
				{				
					stream = segment.GetStream(segment.ContentOffset, segment.ContentLength);
				}
				else
				{
					stream = segment.GetStream(segmentoffset, section.Length);
				}

				task = CreateStreamWriteTask(section, stream, segment);
			}
			else
			{
				// 4508-07: Fragment big streams, using seperate segments to supply each stream-source ...
				task = CreateFragmentationTask(section, segmentoffset, segment);
			}
			
			return task;
		}

		private RepositoryWriteTask CreateStreamWriteTask(StreamSection section, Stream sectionstream, StreamSegment segment)
		{			
			RepositoryWriteTask task = new RepositoryWriteStreamTask(this, sectionstream, section, 
				segment.Format, Protection, Compression);
			
			return task;
		}

		// 4508-08: Converts a segment into multiple StreamSegment operations ...
		private RepositoryWriteTask CreateFragmentationTask(StreamSection section, long segmentoffset, DirectStreamSegment segment)
		{
			Stream fragment;
			
			long ofs;
			long limit;
			long segofs;

			long length;
			RepositoryWriteTask task = null;

			/* 
			 * segmentrelative: 
			 * We can pass the offset to the 'stream', but for records we need to skip the containing 
			 * structure, and simulate 'full into depth 0' in lieu ofcreating another content-wrapper object 
			 * for the fragment read request handler...
			 */
			if (segment.Format == SegmentFormat.LocatorData)
			{
				// 4397-48: In this case the meaningful stream-section is a record/content within the segment,
				// not the segment itself, which is just a welpacking...
				section = new StreamSection(segment.ContentOffset, segment.ContentLength);
				segmentoffset = segment.ContentOffset;
			}

			ofs = section.Offset;
			limit = section.Limit;

			segofs = segmentoffset;

			// The segment's stream length must equal the section span, or the loop would read past
			// or short of the source.
			Check(segment.StreamLength == (limit - ofs));

			// Splits into fragments of at most MaximumFragmentLength; e.g. 10000 bytes with a 4096
			// limit gives 4096, 4096 and 1808. A zero-length section produces no fragment writes,
			// only the digest.
			while (ofs < limit)
			{
				length = Math.Min(MaximumFragmentLength, limit - ofs);
				
				fragment = segment.GetStream(segofs, length);
				
				StreamSection fsec = new StreamSection(ofs, length);
				
				task = Combine(task, new RepositoryWriteStreamTask(this, fragment, fsec, 
					segment.Format, Protection, Compression));
				
				ofs += length;
				segofs += length;
			}

			// 4508-09: Add a digest operation to create the content-key and string-name for the full stream,
			// a task that is derived from the initial segment...
			task = Combine(task, new RepositoryDigestTask(segment.GetStream(segmentoffset, section.Length)));
			
			return task;
		}

		// 4508-10: Write a locator into elements in the repository ...
		// NOTE: need this to support copy-on-write locator-segments in segment-maps...
		private RepositoryWriteTask CreateLocatorCopyTask(StreamSection section, long segofs, LocatorSegment lseg)
		{			
			// 4522-02: ok, one issue here is that the content-stream-offset-and-length
			// values can be inside the outer-read-section, which would cause
			// those extra parts never to be read, and 'section' may not fullt align with
			// the content.  To avoid this, we contextualize the inner-section to the
			// content-of-and-aligned to the segment, rather than the underlying file...
			long segmentoffset = segofs + lseg.StreamOffset;
			// The section length is kept while the offset is shifted by the inner segment's stream
			// offset, e.g. segofs 100 and StreamOffset 40 read 40 bytes... at 140 when length is
			// 40.
			long length = section.Length;
			
			// 4298-44: Supply the segment-map for the underlying locator ...
			RepositoryWriteTask task = BuildSegmentPlan(lseg.Locator.Read(segmentoffset, length));
			
			Trace(ShowPlan, "M4298-15: R-WRITE copy [" + lseg + "] ...", ObjectDebugFormatter.ToDebugString(section), task?.ToDebugString(0));

			return task;
		}

		// 4403-01: Combine ...
		private RepositoryWriteTask Combine(RepositoryWriteTask a, RepositoryWriteTask b)
		{
			RepositoryWriteTask op;
			
			// Null counts as an empty plan, so chaining from null simply returns the other task.
			if (null == a && null == b)
			{
				op = null;
			}
			else if (null == a)
			{
				op = b;
			}
			else if (null == b)
			{
				op = a;
			}
			else
			{
				// An existing composite is extended in place, keeping task order flat instead of
				// nesting composites.
				if (a is RepositoryWriteCompositeTask)
				{
					op = ((RepositoryWriteCompositeTask) a).WithTask(b);
				}
				else
				{
					op = new RepositoryWriteCompositeTask().WithTask(a).WithTask(b);
				}
			}

			return op;
		}

		// 4508-12: Determines if the locator should be deferred to an auxiliary file...
		private bool ShouldDeferLocator(IStreamLocator locator)
		{
			bool defer = false;

			// 5026-33: Defer based on the locator's current (encoded) size ...
			long l = locator.EncodedData.Length;
			
			// 4508-41: Use the current repository (or . as default); maybe we should operate the deferral differently...
			IRepositoryLocator iloc = locator.Repository ?? Manager.GetRepositoryLocator(".");

			if (iloc.MaximumInlineContentLength < l)
			{
				defer = true;
			}
			// 4508-43: If locator's are always found in a segment, they should always be deferred; even for a single locator!
			else if (1 < locator.Segments.SegmentCount)
			{
				defer = true;
			}

			return defer;
		}
		
		// 4326-31: If not digest is derived, then derive info from the single content-segment ...
		private byte[] DeriveContentKey(RepositoryWriteResult writeresult)
		{
			SegmentData seg;

			if (null != writeresult.Digest)
			{
				// A digest computed during the write takes priority over the segment's own key.
				return writeresult.Digest; 
			}
			else if ( 1 == writeresult.Segments.Count 
				&& null != (seg = writeresult.Segments[0]) 
				&& seg.Format == SegmentFormat.Content)
			{
				return seg.ContentKey;
			}
			else
			{
				Warning(true, "W4258-21: unable to derive content-key from write-result:", writeresult.ToDebugString());
				
				return null;
			}
		}
	}
}
