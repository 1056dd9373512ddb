using System.IO;
using System.Threading.Tasks;
using DRATAVEL;
using DRATAVEL.Data;
using DRATAVEL.Extensions;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

public class CubeClientExtensionsTests
{
    [Fact]
    public async Task DeleteRetainsWithDeleteActionOnTheContentKey()
    {
        var client = new RetainRecorder();
        var key = new byte[32];
        key[0] = 7;

        var response = await client.Delete(key);

        Assert.Same(client.Response, response);
        Assert.Equal(RetentionAction.Delete, client.Request.Action);
        Assert.Equal(new[] { key }, client.Request.Affected.StreamKeys);
    }

    // Records the one RETAIN request the extension sends; the other calls are not part of the job.
    private class RetainRecorder : ICUBE4365Client
    {
        public RetentionRequest Request;
        public readonly RetentionResponse Response = new RetentionResponse();

        public object Credential { get; set; }
        public string Location { get; set; }

        public Task<RetentionResponse> Retain(RetentionRequest request)
        {
            Request = request;
            return Task.FromResult(Response);
        }

        public Task<AttachResponse> Attach(byte[] anchorkey, params AttachParameters[] parameters) => throw new System.NotSupportedException();
        public Task<ControlResponse> Control(ControlRequest request) => throw new System.NotSupportedException();
        public Task<INotificationListener> CreateNotificationListener(string instance) => throw new System.NotSupportedException();
        public Task<Stream> Get(byte[] streamkey, object parameter = null) => throw new System.NotSupportedException();
        public Task<bool> Head(byte[] streamkey, object parameter = null) => throw new System.NotSupportedException();
        public Task<System.Collections.Generic.IEnumerable<byte[]>> Head(System.Collections.Generic.IEnumerable<byte[]> keys) => throw new System.NotSupportedException();
        public Task<StreamKeySet> Head(StreamKeySet argument) => throw new System.NotSupportedException();
        public Task<ManifestResponse> Manifest(ManifestRequest request) => throw new System.NotSupportedException();
        public Task<PullResult> Pull(PullParameters parameters) => throw new System.NotSupportedException();
        public Task<PushResult> Push(PushRequest request) => throw new System.NotSupportedException();
        public Task<byte[]> Put(Stream source, PutParameters parameter = null) => throw new System.NotSupportedException();
        public Task<QueryResponse> Query(QueryRequest request) => throw new System.NotSupportedException();
        public Task<StatusResponse> Status(StatusRequest request = null) => throw new System.NotSupportedException();
        public Task<SubscribeResponse> Subscribe(SubscribeRequest request = null) => throw new System.NotSupportedException();
        public void Dispose() { }
    }
}
