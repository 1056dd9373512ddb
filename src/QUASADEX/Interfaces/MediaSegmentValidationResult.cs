/*
 * Result pairing a media key with its state and stream descriptors.
 */
using Cube.Interface.Database;

namespace QUASADEX.Interfaces
{
  public class MediaSegmentValidationResult
  {
    public byte[]              MediaKey;
    public MediaState          State;
    public MediaStreamDescriptor[] Streams;
  }
}
