using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;

using Common;

using DORLERIA.Interfaces;
using DORLERIA.Streams;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Segments;
using DORLERIA.Streams.Data;
using DORLERIA.Changes;

namespace DORLERIA.FileSystems.Aggregation
{
  /// <summary>
  /// Packs small single-segment raw streams into a run of AggregateContainers, opening a new one
  /// when the current one is closed or full.
  /// </summary>
  internal class StreamContentAggregate : IDisposable
  {
    private readonly List< AggregateContainer > _containerlist;

    public ILocalStreamRepository LSR { get; }
    private AggregateContainer GetCurrent( long bytesrequired )
    {
      var result = this._containerlist.LastOrDefault();
      if( ( result?.IsClosed ?? true ) || false == result.CanAccomodate( bytesrequired ) )
      {
        result = new AggregateContainer( this.LSR );
        this._containerlist.Add( result );
      }
      return result;
    }

    public StreamContentAggregate( ILocalStreamRepository lsr )
    {
      this.LSR = lsr ?? throw new ArgumentNullException( nameof( lsr ) );

      this._containerlist = new List<AggregateContainer>();
    }
    private bool Verbose { get => ClassTrace.IsTraceEnabled( typeof( StreamContentAggregate ) ); }
    public override string ToString() => GetType().Name;
    /// <summary>
    /// Conditional on DEBUG: in release builds these calls and the evaluation of their arguments
    /// are removed.
    /// </summary>
    [Conditional( "DEBUG" )]
    protected void Trace( bool condition, string message, params object[] data )
    {
      if( condition )
      {
        Trace( true, LogSeverity.Information, message, data );
      }
    }
    [Conditional( "DEBUG" )]
    protected void Trace( bool condition, LogSeverity severity, string message, params object[] data )
    {
      if( condition )
      {
        Log.Create( severity ).WithHeader( "[{0,-30}] {1}", this, message ).WithData( data ).Submit();
      }
    }
    protected static void Check( bool condition, string message = null )
    {
      if( false == condition )
      {
        throw new ApplicationException( message ?? "M4928-12: aggregate check error." );
      }
    }

    public void Dispose()
    {
      foreach( var container in this._containerlist )
      {
        ( container as IDisposable )?.Dispose();
      }
      this._containerlist.Clear();
    }

    /// <summary>
    /// This function is called to add a new stream to this content aggregator.
    /// If the new content is eligible for aggregation a new aggregated content is returned.
    /// If not, the original content is returned unmodified and can be copied remotely to the collection repository.
    /// </summary>
    /// <param name="content">A content to be aggregated to the unprotected stream container.</param>
    /// <returns>An aggregate content or the original content.</returns>
    public IStreamContent AddContent( IStreamContent content )
    {
      IStreamContent result;

      IStreamLocator locator = default; StreamSegment streamsegment = default; RepositorySegment rs = default;
      // Eligible: not yet aggregated, one raw repository segment, and starting at stream offset
      // zero. The assignments inside the condition capture the values used below.
      if( false == content.IsAggregated && null != ( locator = LocatorFormatter.FromSourceString( content.Source, null ) )
        && 1 == locator.Segments.SegmentCount && null != ( streamsegment = locator.Segments.Segments.First() ) && SegmentFormat.Raw == streamsegment.Format
        && null != ( rs = streamsegment as RepositorySegment ) && 0L == rs.StreamOffset )
      {
        // stream is eligible for aggregation: add it to the unprotected container:

        Stream stream = null; AggregateContainer container;
        long before, size = rs.StreamLength;
        try
        {
          // The container is chosen by the declared stream length before the file is opened.
          container = GetCurrent( size );
          try
          {
            stream = LSR.ReadFile( rs.StreamKey ); // the stream should be found.
            // The current write position becomes the content's offset inside the container.
            before = container.Stream.Position;

            Trace( Verbose, "M4927-01: [" + content?.ToString() + "] " + DigestFormatter.To20String( rs.StreamKey ) + " aggregate at (" + before.ToString() + ", " + content.FileSize.ToString() + ")", locator.ToDebugString(), streamsegment.ToDebugString() );
            container.AddStream( stream );

            result = new AggregatedStreamContent(
              container: container,
              content: content,
              locator: locator,
              segment: rs,
              offset: before
              );
          }
          catch( Exception error )
          {
            Trace( true, LogSeverity.Error, "E5015-01: aggregate content " + DigestFormatter.To20String( rs.StreamKey ) + " was not found, ignored:", error );
            result = content;
          }
        }
        finally
        {
          stream?.Dispose();
        }
      }
      else
      {
        result = content; // no aggreatation, just add it to stream result list for remote copying.
      }
      return result;
    }
  }
}
// EOF
