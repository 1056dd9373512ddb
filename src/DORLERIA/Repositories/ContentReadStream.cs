using System;
using System.IO;

namespace DORLERIA.Repositories{
  /// <summary>
  /// Reads one stored stream of a repository by its digest; the stream is opened at the first read.
  /// </summary>
  public class ContentReadStream: Stream {
    private readonly IStreamRepository _repository;
    private readonly byte[] _digest;
    private Stream _source;

    public ContentReadStream(IStreamRepository repository, byte[] digest) {
      _repository = repository ?? throw new ArgumentNullException(nameof(repository));
      _digest = digest ?? throw new ArgumentNullException(nameof(digest));
      }

    private Stream Source => _source ?? (_source = _repository.Get(_digest, null) ?? throw new FileNotFoundException("E2320-09: stream not found in repository [" + _repository + "]."));

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => Source.Length;
    public override long Position { get => Source.Position; set => throw new NotSupportedException(); }
    public override int Read(byte[] buffer, int offset, int count) => Source.Read(buffer, offset, count);
    public override void Flush() {}
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    protected override void Dispose(bool disposing) {
      if (disposing) _source?.Dispose();
      base.Dispose(disposing);
      }
    }
  }
