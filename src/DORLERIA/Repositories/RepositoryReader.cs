using DORLERIA.Repositories.Abstract;
using DORLERIA.Streams;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.IO;
using DORLERIA.Streams.IO.Contexts;
using DORLERIA.Streams.IO.Read;
using DORLERIA.Streams.Segments;
using Common;
using Common.Segmentation;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DORLERIA.Repositories
{
   /// <summary>
   /// Serves translation of a given stream map into a native out of one or more repository stream reads.
   /// </summary>
   public class RepositoryReader : RepositoryIoBase, IRepositoryReader
   {
      #region factory / primitives

      /// <summary>
      /// Creates a new stream reader.
      /// </summary>
      public RepositoryReader() { }

      /// <summary>
      /// Returns true, if the display of calls to the repository is enabled.
      /// </summary>
      protected bool ShowCalls => ClassTrace.IsTraceEnabled(typeof(RepositoryReader));

      /// <summary>
      /// Returns always true.
      /// </summary>
      protected override bool Verbose => true;

      /// <summary>
      /// Conditionally traces the details of a read call.
      /// </summary>
      /// <param name="task"></param>
      [Conditional("DEBUG")]
      private void TraceCall(StreamSegmentMap map, RepositoryReadTask result, byte[] buffer, long position, long count)
      {
         if (ShowCalls)
            Trace(true, "M4291-02: R-READ (" + buffer.GetHashCode().ToString("X8") + ": " + position.ToString("X5") + ".." + (position + count).ToString("X5") + "):", result.ToDebugString(), map.ToDebugString());
      }

      #endregion factory / primitives

      #region impl. / IRepositoryReader

      /// <summary>
      /// Inittiates an asynchronous read from the given stream segment map of a given number of bytes started at the indicated position.
      /// </summary>
      /// <param name="map">The stream segment map acting as read operation mask.</param>
      /// <param name="position">The relative stream position where the read should start in bytes.</param>
      /// <param name="buffer">The buffer where to store the result of the read operation.</param>
      /// <param name="offset">The zero-based buffer index starting to write to in bytes.</param>
      /// <param name="count">The number of bytes to read.</param>
      /// <returns>Returns the number of bytes read.</returns>
      public int Read(StreamSegmentMap map, long position, byte[] buffer, int offset, int count)
      {
         return ReadAsync(map, position, buffer, offset, count).Result.Bytes;
      }

#pragma warning disable CA1822
#pragma warning disable CA1063
      public Task<RepositoryReadResult> ReadAsync(StreamSegmentMap map, long position, byte[] buffer, int offset, int count)
      {
         RepositoryReadTask task;
         // A context is created only when none is current, and it is disposed right after the
         // tasks are built, before they start. Tasks built inside an outer context are enrolled in
         // that one instead.
         using (var ctx = IoContext.Current == null ? new RepositoryReadContext(nameof(RepositoryReader)) : null)
            task = CreateReadTask(map, position, buffer, offset, count);

         Check(task != null);

         TraceCall(map, task, buffer, position, count);

         // The returned task is started here, so Read blocks on its Result and turns any failure
         // into an AggregateException.
         return task.Start();
      }
#pragma warning restore CA1063
#pragma warning restore CA1822
      #endregion impl. / IRepositoryReader

      #region transformation

      /// <summary>
      /// Converts a stream map into a response object encapsulating a list of read tasks.
      /// </summary>
      /// <param name="map"></param>
      /// <returns></returns>
      private RepositoryReadTask CreateReadTask(StreamSegmentMap map, long position, byte[] buffer, long offset, long count)
      {
         RepositoryReadTask result = null;

         // The map splits the requested range into instructions in stream order; offset advances
         // by each length, so the parts fill the buffer back to back.
         var instructions = map.Read(position, count);

         RepositoryReadTask part;
         foreach (var ri in instructions)
         {
            part = CreateReadTask(ri, buffer, offset);

            result = Combine(result, part);

            offset += ri.Length;
         }

         // This requires the map to return at least one instruction; with zero instructions result
         // stays null.
         Check(result != null);

         if (ShowIO) Trace(ShowIO, "M4315-02: R-READ instructions [" + IoContext.Current?.ToString() + "]:", instructions.ToDebugString(), result.ToDebugString(), Log.GetStackTrace());

         return result;
      }

      private RepositoryReadTask CreateReadTask(ReadInstruction<StreamSegment> ri, byte[] buffer, long offset)
      {
         RepositoryReadTask result;

         var segment = ri.Content;
         if (segment != null)
         {
            var format = segment.Format;

            // The format is taken before unwrapping, so a reformat segment is dispatched by its
            // own format but read through its base segment.
            if (segment is ReformatSegment rfs) segment = rfs.BaseSegment;

            switch (format)
            {
               case SegmentFormat.Content: result = CreateContentReadTask(ri, segment, buffer, offset); break;
               case SegmentFormat.Locator: result = new RepositoryReadLocatorTask(this, segment, ri.ContentOffset, buffer, offset, ri.Length); break;

               default: throw new NotSupportedException("E4291-25: segment format " + format + " was not supported.");
            }
         }
         else
            result = new RepositoryReadZeroTask(buffer, offset, ri.Length);

         return result;
      }

      private RepositoryReadTask CreateContentReadTask(ReadInstruction<StreamSegment> ri, StreamSegment segment, byte[] buffer, long offset)
      {
         RepositoryReadTask result;

         if (segment is RepositorySegment rs)
            result = new RepositoryReadStreamTask(rs, ri.ContentOffset, buffer, (int)offset, (int)ri.Length);
         else if (segment is LocatorSegment sls)
         {
            Check(sls.Format == SegmentFormat.Content);

            // A nested locator recurses with its own offset added to the instruction's offset, for
            // example 100 + 20 reads the inner map from 120.
            result = CreateReadTask(sls.Locator.Segments, segment.ContentOffset + ri.ContentOffset, buffer, offset, ri.Length);
         }
         else if (segment is StaticSegment ss)
            result = new RepositoryReadStaticTask(ss, ri.ContentOffset, buffer, offset, ri.Length);
         else if (segment is BufferSegment bs)
            result = new RepositoryReadBufferTask(bs, ri.ContentOffset, buffer, offset, ri.Length);
         else
            throw new NotSupportedException("E4291-23: segment [" + ri.Content + "] was not supported.");

         // Only tasks without a CIO are enrolled in the current I/O context.
         if (result.CIO == null)
            IoContext.AddTask(result);

         return result;
      }

      /// <summary>
      /// Combines both read tasks into a group read task and returns it.
      /// </summary>
      /// <param name="a"></param>
      /// <param name="b"></param>
      /// <returns></returns>
      private static RepositoryReadTask Combine(RepositoryReadTask a, RepositoryReadTask b)
      {
         RepositoryReadTask result;

         if (a == null && b == null) result = new RepositoryReadCompositeTask();
         else if (a == null /*   */) result = b;
         else if (b == null /*   */) result = a;
         else
         {
            // Composites are extended in place, so a sequence of parts builds one flat composite
            // rather than a nested chain.
            if (a is RepositoryReadCompositeTask ac)
               result = ac.WithTask(b);
            else
               result = new RepositoryReadCompositeTask().WithTask(a).WithTask(b);
         }

         return result;
      }

      #endregion transformation
   }
}
