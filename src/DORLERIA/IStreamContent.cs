/*
 * Contract for a piece of stream content: its digest, size and source, dynamic or aggregated
 * flags, its selected repository, pinning per requestor, and opening its data.
 */
using System.IO;

using DORLERIA.Configuration;
using DORLERIA.Content;
using DORLERIA.Converters;
using DORLERIA.Security;
using Common;

namespace DORLERIA {
  public interface IStreamContent  {
    byte[] OriginalDigest { get; }
    long? FileSize { get; }
    string Source { get; }

    bool IsAggregated { get; }
    bool IsDynamic { get; }

    object SelectedRepository { get; }
    void SetSelectedRepository(object argument);
    IDynamicContentSource ContentSource { get; }
    byte[] CalculateDigest();
    bool Pin(object requestor);
    bool UnPin(object requestor);
    Stream GetContent();
    }
  }
