/*
 * Head request and response for a storage key, reporting whether data exists and its size along
 * with retention, storage and last-attachment details.
 */
using Cube.Attributes;
using Cube.Interface.Consensus;
using Cube.Interface.Messages;
using Cube.Interface.Network;
using System;

namespace Cube.Interface.Messages { 
  public class HeadRequest : ProviderKeyRequest {
    public HeadMode Mode;
    public object  Parameters               { get; private set; }

    private HeadRequest() { }

    /// <summary>
    /// Parameters is untyped and optional, so the receiver has to know what each mode carries.
    /// </summary>
    public HeadRequest(INode s, Address r, byte[] key, HeadMode mode, object p = null) 
      : base(s, r, key)
    {
      Mode       = mode;
      Parameters = p;
    }
  }

  public class HeadResponse : ProviderResponse {
    public RetentionStatus Retained;
    public bool           HasData                      { get; set; }
    public long                Size                    { get; private set; }
    public bool           PAModified                   { get; set; }
    public IDataStorageBinding
                          StorageAvailable              { get; set; }
    public IDataStorageBinding
                          StorageBindings               { get; set; }
    public RetentionInfo[] RetentionInfos               { get; set; }
    public DateTime        LastAttachment               { get; set; }

    private HeadResponse() { }

    public HeadResponse(HeadRequest request, bool hasdata, long size) : base(request)
    {
      Key            = request.Key;
      HasData        = hasdata;
      // Size is -1 whenever there is no data, whatever size was passed: hasdata false with size
      // 100 gives -1. It reads HasData, so HasData must be assigned first.
      Size           = (HasData ? size : -1);
    }
  }
}
