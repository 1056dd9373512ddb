// ==========================================================================
// CUBE.Server.Database.Media.MediaStreamLocator.cs
// ==========================================================================
namespace Cube.Database.Media
{
   /// <summary>
   /// MediaStreamLocator wrapper.
   /// </summary>
   public class MediaStreamLocator
   {
        /// <summary>
        /// Unique Media container id (LMID) within this local registry.
        /// </summary>
        public int LMID;
        /// <summary>
        /// Seek position, or 0 to write a new Media container.
        /// </summary>
        public long Offset;
        /// <summary>
        /// Length (uncompressed) of the Media container.
        /// </summary>
        public long Length;
        /// <summary>
        /// True if this was a pre-existing locator id (container).
        /// </summary>
        public bool WasExisting;
   }
}
