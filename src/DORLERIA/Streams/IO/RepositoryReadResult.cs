namespace DORLERIA.Streams.IO
{
  /// <summary>
  /// Represents the result of a io read operation.
  /// </summary>
  public class RepositoryReadResult
  {
    /// <summary>
    /// The number of bytes read.
    /// </summary>
    public int Bytes;
  }
}
