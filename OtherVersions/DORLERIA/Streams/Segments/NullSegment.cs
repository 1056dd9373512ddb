/*
 * A segment that overrides nothing, so every StreamSegment default applies; debug text uses it for
 * null content.
 */
namespace DORLERIA.Streams.Segments
{
  internal class NullSegment : StreamSegment
  {
    public NullSegment()
    {
    }
  }
}
