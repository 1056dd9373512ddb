/*
 * Plain result holding a count and the last attachment timestamp.
 */
using System;

namespace Cube.Interface.Bulk {
  public class AttachmentBulkResult {
    public int Count;
    public DateTime LastAttachment;
  }
}
