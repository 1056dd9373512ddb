using System;
using System.IO;
using System.Threading.Tasks;

using Common;

using DRATAVEL.Data;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Replication;
using DRATAVEL.Replication.Targets;

namespace DRATAVEL.Network.Host
{
    /// Network service host, PUSH method (CUBE-PUSH WEB)
    ///
    /// The counterpart of PULL: writes replication records into this repository, read from a
    /// "file:" source or given in the request for "input:".
    internal class CUBE_PUSH
    : WebCubeTask<PushRequest, PushResult>
    {
        public CUBE_PUSH(WebCallContext cc): base(cc)
        {
        }

        protected override bool OnBegin()
        {
            base.OnBegin();
            Work().ContinueWith(OnComplete);
            return (false);
        }

        private void OnComplete(Task task)
        {
            Exception exception = (task.Exception);
            if (null != exception)
            {
                exception = exception.PruneToSignificant();
                Warning(true, "W4739-09: CUBE method PUSH failed: " + exception.Message, exception);
            }
            this.SetComplete(task.Exception);
        }

        private async Task Work()
        {
            // replication reads and writes the whole repository
            CUBEFunctionDriver.CheckAccess(this, PermissionLevel.Administrator);
            ReplicationWriteParameters records = await ReadSource(APIRequest.Source);

            var writer = new CUBE4456ReplicationWriter(this.CC.Dispatcher.GetConnection);
            writer.CertificateCache = Dispatcher.Server.CCM;
            writer.ContentToCache = content => LSR.Put(new MemoryStream(content));
            writer.Write(records);

            this.Trace(true, "M4738-09: PUSH wrote " + (records.Records?.Count ?? 0) + " record(s).");

            this.APIResult = new PushResult() { RecordsWritten = records.Records?.Count ?? 0 };
        }

        private async Task<ReplicationWriteParameters> ReadSource(string source)
        {
            if (!Uri.TryCreate(source, UriKind.Absolute, out Uri uri))
            {
                throw new ArgumentException("E4738-08: CUBE method PUSH source URI expected.");
            }

            switch (uri.Scheme)
            {
                case "file":
                    {
                        IReplicationSource container = new FileReplicationContainer(uri, PutContent);
                        return await container.Read();
                    }
                case "input":
                    {
                        return APIRequest.Records ?? throw new ArgumentException("E4738-09: CUBE method PUSH records expected.");
                    }
                default:
                    {
                        throw new NotSupportedException("E4738-10: CUBE method PUSH source scheme " + uri.Scheme.Quote() + " was not supported.");
                    }
            }
        }

        private Task<byte[]> PutContent(Stream content)
        {
            return Task.FromResult(LSR.Put(content));
        }
    }
}
