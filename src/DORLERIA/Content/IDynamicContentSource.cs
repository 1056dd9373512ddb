/*
 * Supplies a readable Stream for a given piece of stream content.
 */
using System.IO;

namespace DORLERIA.Content {
  public interface IDynamicContentSource {
    Stream OpenContent(IStreamContent content);
    }
  }
