// ==========================================================================
// CUBE.Server.Database.Media.MediaWriteResult.cs
// ==========================================================================
namespace Cube.Database.Media
{
   /// <summary>
   /// MediaWriteResult wrapper.
   /// </summary>
   public class MediaWriteResult
   {
        /// <summary>
        /// Resultant locator, if known.  This may be NULL for failed operations.
        /// </summary>
        public MediaStreamLocator Locator;
        /// <summary>
        /// The disposition of the request.
        /// </summary>
        public MediaWriteDisposition Disposition;
   }
}
