/*
 * Attachment parameters plus CACL and insert, update and delete timestamps for import.
 */
using System;
using Cube.Database;

namespace Cube.Interface.Bulk {
  public class AttachmentImportParameters : AttachmentParameters {
    public CanonicalAccessControl CACL;
    public DateTime InsertTime;
    public DateTime UpdateTime;
    public DateTime DeleteTime;
  }
}
