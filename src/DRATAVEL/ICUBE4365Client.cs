using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using DRATAVEL.Data;

namespace DRATAVEL
{
    /// <summary>
    /// Client of a CUBE repository; DRATAVELFactory creates one for an endpoint URI.
    /// </summary>
    public interface ICUBE4365Client : IDisposable
    {
        object Credential { get; set; }

        string Location { get; set; }

        Task<AttachResponse> Attach(byte[] anchorkey, params AttachParameters[] parameters);

        Task<ControlResponse> Control(ControlRequest request);

        Task<INotificationListener> CreateNotificationListener(string instance);

        Task<Stream> Get(byte[] streamkey, object parameter = null);

        Task<bool> Head(byte[] streamkey, object parameter = null);

        Task<IEnumerable<byte[]>> Head(IEnumerable<byte[]> keys);

        Task<StreamKeySet> Head(StreamKeySet argument);

        Task<ManifestResponse> Manifest(ManifestRequest request);

        Task<PullResult> Pull(PullParameters parameters);

        Task<PushResult> Push(PushRequest request);

        Task<byte[]> Put(Stream source, PutParameters parameter = null);

        Task<QueryResponse> Query(QueryRequest request);

        Task<RetentionResponse> Retain(RetentionRequest request);

        Task<StatusResponse> Status(StatusRequest request = null);

        Task<SubscribeResponse> Subscribe(SubscribeRequest request = null);
    }
}
