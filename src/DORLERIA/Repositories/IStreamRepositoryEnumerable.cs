/*
 * Stream repository that can also enumerate the digests it holds.
 */
using System.Collections.Generic;

namespace DORLERIA.Repositories{
  public interface IStreamRepositoryEnumerable: IStreamRepository,IRepository {
    IEnumerable<byte[]> GetStreamDigests(); 
    }

  }
