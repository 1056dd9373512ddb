/*
 * AttachmentRecord with added ACL, DeleteTime and Retentions fields.
 */
using Cube.Database;
using System;

namespace Cube.Interface.Bulk {
  public class AttachmentBulkRecord : AttachmentRecord {
    public string ACL;
    public DateTime DeleteTime;
    public RetentionBulkContainer Retentions;
  }
}
