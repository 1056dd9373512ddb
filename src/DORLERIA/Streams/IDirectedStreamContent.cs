/*
 * Stream content that groups per-repository items, tracks a current item and a pending write, and
 * can register or look up content by repository.
 */
using System.Collections.Generic;

namespace DORLERIA.Streams {
  public interface IDirectedStreamContent: IStreamContent {
    IStreamContent Current { get; }
    IEnumerable<IStreamContent> Items { get; }
    IPendingWrite PendingWrite { get; set; }
    void RegisterStaticContent(IStreamContent sc);
    bool HasRepository(object r);
    bool TryGetRepositoryContent(object r, out IStreamContent sc);
    IEnumerable<IStreamContent> GetUndirectedContents();
    }
  }
