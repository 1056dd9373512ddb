/*
 * Returns an attachment's bytes: the inline Content when it is set, otherwise the whole stream the
 * provider returns for ContentKey, copied into memory.
 */
using Cube.Interface;
using System.IO;

namespace Cube.Extensions {
  public static class AttachmentRecordExtensions {
    public static byte[] GetContent(this AttachmentRecord record, IProvider provider) {
      if (record.Content != null) {
        return record.Content;
      } else {
        using (var ms = new MemoryStream()) {
          provider.Get(record.ContentKey, null).CopyTo(ms);
          return ms.ToArray();
        }
      }
    }
  }
}
