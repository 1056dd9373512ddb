/*
 * Repository keyed by byte-array digests, with a bool Head, a Stream-returning Get, and a Put that
 * returns bytes.
 */
using System.IO;
using DORLERIA.Repositories.Data;
namespace DORLERIA {
  public interface IStreamRepository: IRepository {
    bool Head(byte[] digest, object parameter = null);
    Stream Get(byte[] digest, object parameter = null);
    byte[] Put(Stream stream, object parameter = null);
    }
  }
