/*
 * Defines segment kinds: ones that open their bytes directly as a stream, ones that stand for
 * another locator's content, and an empty placeholder.
 */
using DORLERIA.Streams.Data;
using System.IO;
using Common;
using Common.Segmentation;

namespace DORLERIA.Streams.Segments
{
    public abstract class DirectStreamSegment : StreamSegment
    {
        public abstract Stream GetStream();
        public abstract Stream GetStream(long offset, long length);
    }

    public class LocatorSegment : StreamSegment
    {
        public IStreamLocator Locator { get; }
        public override long StreamLength { get; }

        public LocatorSegment(IStreamLocator locator)
        {
            this.Locator = locator;
            // The length is captured once, from the nested locator's ContentLength at
            // construction.
            this.StreamLength = locator.ContentLength;
        }
    }

    #region Implementation

    internal class NullSegment : StreamSegment
    {
    }

    #endregion
}
