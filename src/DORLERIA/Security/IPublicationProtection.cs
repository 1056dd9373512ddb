using System.Collections.Generic;
using System.Threading.Tasks;
using Security.Context;

namespace DORLERIA.Security {

  /// <summary>
  /// content protection for streams of a publication
  /// </summary>
  public interface IPublicationProtection {
    /// <summary>
    /// true if protection mechanism is available
    /// </summary>
    bool IsAvailable { get; }    
    /// <summary>
    /// identifier that is used to locate protections in catalogs
    /// </summary>
    string KeyIdentifier { get; }
    /// <summary>
    /// XML representation of wrapped keys for storage in manifest
    /// </summary>
    IEnumerable<string> Locations { get; }
    /// <summary>
    /// return the catalog content key if available (readonly)
    /// </summary>
    byte[] CryptogramContentKey { get; }
    /// <summary>
    /// protect the publication content key for storage in one or
    /// more catalog services
    /// </summary>
    Task AddParticipants(params ISecurityContext[] participants);
    /// <summary>
    /// submit the publication content key to the repository
    /// service provider
    /// </summary>
    Task<byte[]> Push(IRepositoryLocator repository);
    /// <summary>
    /// fetch the publication content key from the repository
    /// </summary>
    /// <param name="contentkey">known repository content key</param>
    Task Pull(IRepositoryLocator repository, byte[] contentkey);
    /// <summary>
    /// Encrypts content with the publication content key. It needs the key to be available first,
    /// whether pulled or created.
    /// </summary>
    Task<byte[]> ProtectContent(byte[] plaintext);
    /// <summary>
    /// The inverse of ProtectContent, using the same publication key.
    /// </summary>
    Task<byte[]> UnProtectContent(byte[] ciphertext);
    }
  }
