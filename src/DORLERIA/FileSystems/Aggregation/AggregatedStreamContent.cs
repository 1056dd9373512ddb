/*
 * Stands for one stream copied into an AggregateContainer at TargetOffset. The content cannot be
 * read, and its digest and size come from the original content. Its locator is built lazily. If
 * the container then holds more than one stream, the container is closed and the content is mapped
 * into the container's stream. With a single stream, the original locator is kept.
 */
using System;
using System.IO;

using Common;

using DORLERIA.Streams;
using DORLERIA.Streams.Abstract;
using DORLERIA.Content;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.Segments;
using DORLERIA.Interfaces;

namespace DORLERIA.FileSystems.Aggregation
{
  /// <summary>
  /// Stream content that was appended to an aggregate container.
  /// </summary>
  internal class AggregatedStreamContent :
    IStreamContent,
    IAggregateStreamContent,
    IStaticStreamContent
  {
    /// <summary>
    /// Created once by ValidateLocator, and also reached through Source.
    /// </summary>
    private readonly Lazy< IStreamLocator > _locator;
    private readonly Lazy< string > _source;
    protected AggregateContainer Container { get; }
    /// <summary>
    /// Null: this content has no dynamic source.
    /// </summary>
    public IDynamicContentSource ContentSource => null;
    public long? FileSize => this.OriginalContent.FileSize;
    public bool IsAggregated => true;
    public bool IsDynamic => false;
    protected IStreamLocator Locator => this._locator.Value;
    public IStreamContent OriginalContent { get; }
    public byte[] OriginalDigest => this.OriginalContent.OriginalDigest;
    public IStreamLocator OriginalLocator { get; }
    private RepositorySegment OriginalSegment { get; }
    public string Source => this._source.Value;
    public object SelectedRepository => null;
    public long TargetOffset { get; }

    /// <summary>
    /// No argument is checked for null here; a null container or segment fails later in
    /// ValidateLocator.
    /// </summary>
    public AggregatedStreamContent( AggregateContainer container, IStreamContent content, IStreamLocator locator, RepositorySegment segment, long offset )
    {
      this.Container = container;
      this.OriginalLocator = locator;
      this.OriginalSegment = segment;
      this.OriginalContent = content;
      this.TargetOffset = offset;

      this._locator = new Lazy<IStreamLocator>( this.ValidateLocator );
      this._source = new Lazy<string>( this.ValidateSource );
    }
    public override string ToString() => GetType().Name;
    protected static void Check( bool condition, string message = null )
    {
      if( false == condition )
      {
        // Thrown with the default message when no message is given.
        throw new ApplicationException( message ?? "M4930-07: aggregated stream check." );
      }
    }
    private IStreamLocator ValidateLocator()
    {
      IStreamLocator result;

      var segment = this.OriginalSegment;
      byte[] streamkey = null;
      // The count is read when the locator is first requested, and Lazy caches the outcome.
      if( 1 < this.Container.NumberOfStreams )
      {
        // Closing installs the container so that StreamKey exists. From then on IsClosed is true,
        // and StreamContentAggregate.GetCurrent starts a new container.
        this.Container.Close(); // must close now
        streamkey = this.Container.StreamKey;
        // Built from the original segment, the container's stream key and this content's offset
        // within the container.
        var s = new RepositorySegment( segment, streamkey, this.TargetOffset );

        var map = new StreamSegmentMap();
        // One entry covers the whole content length, starting at zero, mapped onto that segment.
        map.Write( 0L, segment.ContentLength, 0L, s, 0L );

        result = new LocatorFactory( null ).Create( map, this.OriginalDigest, this.FileSize );
      }
      else
      { // this is the only stream in the container. No aggregation.
        result = this.OriginalLocator;
      }

      // Either locator must be persistent and carry a content key, or an ApplicationException with
      // the default message is thrown.
      Check( result.IsPersistent ); Check( null != result.ContentKey );

      return result;
    }
    private string ValidateSource()
    {
      // Reading Source forces the locator, so it may close the container.
      var result = LocatorFormatter.ToSourceString( this.Locator );
      return result;
    }

    public byte[] CalculateDigest() => this.OriginalContent.OriginalDigest;

    public Stream GetContent()
    {
      // Always throws; callers must use the locator rather than the bytes.
      throw new NotSupportedException( "M4930-08: aggregated stream content cannot be read." );
    }
    /// <summary>
    /// Pin and UnPin always succeed and keep no state.
    /// </summary>
    public bool Pin( object requestor ) => true; // no security pinning for this kind of content.
    public void SetSelectedRepository( object argument )
    {
      // no selection required: this content does not require downloads.
    }
    public bool UnPin( object requestor ) => true; // no security pinning for this kind of content.
  }
}
// EOF
