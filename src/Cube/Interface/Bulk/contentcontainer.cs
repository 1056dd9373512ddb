using System;
using System.IO;
using Common;
namespace Cube.Interface.Bulk {
  /// <summary>
  /// Used for both import and export of attachments.
  /// </summary>
  public class ContentContainer {
    
    /// <summary>
    /// The content stream should not be closed by the implementer or
    /// the container will be invalidated.
    /// </summary>
    public Stream Content;

    /// <summary>
    /// These two are mandatory ...
    /// </summary>
    public string ContentType;

    /// <summary>
    /// These two are mandatory ...
    /// </summary>
    public string Specifier;

    public ContentContainer(string specifier, string contenttype) {
      // Both values are required; null throws ArgumentNullException, while empty strings are
      // accepted.
      Specifier = specifier ?? throw new ArgumentNullException();
      ContentType = contenttype ?? throw new ArgumentNullException();
    }

    public override string ToString() {
      return GetType().Name + "(" + new object[] {
        ContentType,
        Specifier
      }.ToSeparatorList(", ") + ")";
    }
  }
}
