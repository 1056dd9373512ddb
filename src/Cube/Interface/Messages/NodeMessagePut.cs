/*
 * Put request carrying a content stream, key, storage bindings and effects, and the put response
 * with key, disposition and bindings; both implement IMessagePreferTCP.
 */
using Cube.Attributes;
using Cube.Converters;
using Cube.Interface.Consensus;
using Cube.Interface.Messages;
using Cube.Interface.Network;
using System.IO;

namespace Cube.Interface.Messages { 
  public class PutRequest : ProviderRequest, IMessageWithStorageBindings, IMessagePreferTCP {
    [DeferredElement]
    public Stream         Content                 { get; set; }
    public object        Parameters               { get; set; }
    public byte[]             Key                 { get; set; }
    public IDataStorageBinding
                          StorageBindings         { get; set; }
    public PutEffect     Actions                  { get; set; }

    public PutRequest() { }
    public PutRequest(INode s, Address r, Stream content) : base(s, r) => Content = content;
  }

  public class PutResponse : ProviderResponse, IMessagePreferTCP {
    public IDataStorageBinding
                          StorageBindings           { get; set; }
    public PutDisposition Disposition               { get; set; } 

    public PutResponse() { }
    /// <summary>
    /// PutRequest is not a ProviderKeyRequest, so the base constructor leaves Key null; the key is
    /// passed in and set here together with the disposition.
    /// </summary>
    public PutResponse(PutRequest request, byte[] key, PutDisposition disposition)
      : base(request) => (Key, Disposition) = (key, disposition);
  }
}
