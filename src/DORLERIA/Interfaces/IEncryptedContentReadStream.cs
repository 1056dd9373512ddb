using System.IO;

namespace DORLERIA.Interfaces;

/// <summary>
/// Wraps a content stream; the digest is passed alongside for the encrypted inner content.
/// </summary>
[Common.ObjectFactory]
public interface IEncryptedContentReadStream
{
    /// <summary>
    /// Requests an encrypted inner content, encapsulated by an encrypted stream.
    /// </summary>
    /// <param name="content"></param>
    /// <param name="digest"></param>
    /// <returns></returns>
    Stream Open(Stream content, byte[] digest);
}
