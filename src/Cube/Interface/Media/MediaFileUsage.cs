namespace Cube.Interface.Media {
  /// <summary>
  ///   Describes the storage garbage collection task statistics.
  /// </summary>
  public class MediaFileUsage
  {
    /// <summary>
    ///   Gets or sets the local media container volume ID.
    /// </summary>
    public int LMID;

    /// <summary>
    ///   Gets or sets the total size of the attachment content files along with
    ///     all media files in the media container directory.
    /// </summary>
    public long TotalSize;

    /// <summary>
    ///   Gets or sets the amount of disk space in bytes used by the media container
    ///     for current attachment content data file storage, including
    ///     deleted attachment content files that are still retained within the
    ///     media container directory.
    /// </summary>
    public long Used;

    /// <summary>
    ///   Gets or sets the disk space in bytes occupied by any attachment content
    ///     file that is no longer used since all its applied Anchor attachments
    ///     have been deleted, but the file data is still physically present
    ///     within the media volume directory.
    /// </summary>
    public long Deleted;

    /// <summary>
    ///   Gets or sets the count of currently used media attachment content files.
    /// </summary>
    public int CountUsed;

    /// <summary>
    ///   Gets or sets the count of attachment content data files that are no
    ///     longer used since all of its applied Anchor attachments have
    ///     been deleted, but still retained within the media directory.
    /// </summary>
    public int CountDeleted;
  }
}
