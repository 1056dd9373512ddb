/*
 * Copies several small streams into one temporary file and later installs that file in the local
 * stream repository to get a single stream key. Both steps are lazy: the file is opened on first
 * use of Stream, and the install runs on first use of CacheResult, through Close or StreamKey.
 * After a successful install IsClosed turns true. Dispose deletes the temporary file.
 */
using System;
using System.IO;

using Common;

using DORLERIA.Streams;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Data;

namespace DORLERIA.FileSystems.Aggregation
{
  /// <summary>
  /// This class implements a single DORLERIA unprotected stream container. 
  /// Each container is separately distributed to DORLERIA collection repositories as part of aggregated change-sets.
  /// </summary>
  internal class AggregateContainer : IDisposable
  {
    /// <summary>
    /// Opened by ValidateStream on first access to Stream.
    /// </summary>
    private readonly Lazy< FileStream > _stream;
    private readonly Lazy< CacheInstallResult > _cacheresult;

    public FileStream Stream => _stream.Value;
    public byte[] StreamKey => CacheResult.StreamKey;
    private ILocalStreamRepository LSR { get; }
    private CacheInstallResult CacheResult => _cacheresult.Value;
    /// <summary>
    /// True only once the install has finished, since Lazy reports a value only after it is
    /// created.
    /// </summary>
    public bool IsClosed => _cacheresult.IsValueCreated;
    public int ID { get; }
    public long ContainerSizeLimit => MAXIMUM_CONTAINER_SIZE;

    private const long MAXIMUM_CONTAINER_SIZE = 262144L; // 256KB fixed.

    public int NumberOfStreams { get; private set; }

    public AggregateContainer( ILocalStreamRepository lsr )
    {
      this.LSR = lsr ?? throw new ArgumentNullException( nameof( lsr ) );

      this.ID = ObjectNumberFactory.GetNextID();

      this._stream = new Lazy<FileStream>( this.ValidateStream );
      this._cacheresult = new Lazy<CacheInstallResult>( this.ValidateCacheResult );
    }
    public override string ToString() => GetType().Name + "(" + this.ID.ToString() + ")";
    private FileStream ValidateStream()
    {
      // FileMode.Create truncates any file already present under the temporary name.
      var ary = this.LSR.GetTemporaryFile();
      var result = File.Open( ary, FileMode.Create, FileAccess.ReadWrite );

      return result;
    }
    private CacheInstallResult ValidateCacheResult()
    {
      // Rewinds so the install reads from the start; after AddStream the position sits at the end
      // of the data.
      this.Stream.Position = 0L;
      // Blocks on the asynchronous install with .Result.
      var result = this.LSR.InstallStreamAsync( this.Stream ).Result;
      return result;
    }
    public void Dispose()
    {
      // Nothing to delete if no stream was ever added, because the file is never opened.
      if( this._stream.IsValueCreated )
      {
        var name = this._stream.Value.Name;
        this._stream.Value.Dispose();
        File.Delete( name );
      }
    }
    public void AddStream( Stream source )
    {
      // Appends from the source's current position. The container position advances, and
      // StreamContentAggregate reads it beforehand as the new content's offset.
      source.CopyTo( this.Stream );
      this.NumberOfStreams++;
    }
    public void Close() { var validate = this.CacheResult; }// install the container and collect its key.
    /// <summary>
    /// An unopened container accepts any size. Otherwise the sum must stay strictly below 262144:
    /// length 200000 plus 62144 gives false, plus 62143 gives true.
    /// </summary>
    public bool CanAccomodate( long bytesrequired )
    {
      var result = false == this._stream.IsValueCreated
        || this._stream.Value.Length + bytesrequired < this.ContainerSizeLimit;

      return result;
    }
  }
}
// EOF
