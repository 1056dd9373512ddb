/*
 * Writes a stream described by a locator and returns a locator, synchronously or as a Task.
 */
using System.Threading.Tasks;
using DORLERIA.Streams;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.IO;

namespace DORLERIA.Repositories {
  public interface IRepositoryWriter {
    IStreamLocator Write(IStreamLocator locator);
    Task<IStreamLocator> WriteAsync(IStreamLocator locator);
    }
  }
