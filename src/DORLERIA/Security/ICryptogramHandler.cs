/*
 * Tries, asynchronously, to turn a cryptogram source into publication protection.
 */
using System.Threading.Tasks;
using Security.Context;
using DORLERIA.Security.Data;
using DORLERIA.Streams;

namespace DORLERIA.Security {

  public interface ICryptogramHandler {

    Task<IPublicationProtection> TryDecrypt(CryptogramSource source);
    }
  }
