/*
 * Reads replication records, optionally for one entity, and either returns them in the API result
 * or writes them to a file destination. Work runs asynchronously. It checks administrator
 * permission, parses the destination URI and the entity indicator, reads records through the
 * replication reader, and sets APIResult. OnBegin returns false, and OnComplete logs any failure
 * and finishes the call. A file target gets GetContent so it can fetch stored content by key.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Common;
using Serialization;
using DRATAVEL.Data;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Replication;
using DRATAVEL.Replication.Targets;

namespace DRATAVEL.Network.Host
{
    /// Network service host, PULL method (CUBE-PULL WEB)
    ///
    internal class CUBE_PULL
    : WebCubeTask<PullParameters, PullResult>
    {
        public CUBE_PULL(WebCallContext cc): base(cc)
        {
        }

        protected override bool OnBegin()
        {
            Work().ContinueWith(OnComplete);
            return (false);
        }

        private void OnComplete(Task task)
        {
            Exception exception = (task.Exception);
            // Task.Exception is an AggregateException; it is pruned only for the warning, while
            // SetComplete still receives the original.
            if (null != exception) // task faulted and logged a warning
            {
                exception = exception.PruneToSignificant();
                Warning(true, "W4739-08: CUBE method PULL failed: " + exception.Message, exception);
            }
            this.SetComplete(task.Exception);
        }

        private async Task Work()
        {
            // replication reads and writes the whole repository
            CUBEFunctionDriver.CheckAccess(this, PermissionLevel.Administrator);
            // The access check runs before parsing, so a caller without permission is refused
            // before any URI or entity error is raised.
            IReplicationTarget target = ParseDestinationURI(APIRequest.Destination);

            ReplicationReadParameters replpar = new ReplicationReadParameters();
            (replpar.EntityKind, replpar.EntityKey) = (ParseEntityKind(APIRequest.Entity));

            var repldao = new DRATAVEL.Replication.CUBE4456ReplicationReader(this.CC.Dispatcher.GetConnection);
            ReplicationReadResult replicate = repldao.ReplicationRead(replpar);

            this.Trace(true, "M4738-08: PULL found " + (replicate.Records.Count) + " record(s) to replicate ...");

            this.APIResult = (new PullResult());

            if (target == null) APIResult.ReadResult = replicate;
            else await target.Write(replicate);
        }

        private IReplicationTarget ParseDestinationURI(string destination)
        {
            if (!Uri.TryCreate(APIRequest.Destination, UriKind.Absolute, out Uri uri))
            {
                throw new ArgumentException("E4738-05: CUBE method PULL destination URI expected.");
            }

            // A file scheme builds a file container that writes the records, and an output scheme
            // returns null so Work puts the records into APIResult; any other scheme throws
            // NotSupportedException.
            switch (uri.Scheme)
            {
                case "file":
                    {
                        return new FileReplicationContainer(uri, GetContent); // make destination including write
                    }
                case "output":
                    {
                        return null; // indicates output response stream content
                    }
                default:
                    {
                        throw new NotSupportedException("E4738-06: CUBE method PULL destination scheme " + uri.Scheme.Quote() + " was not supported.");
                    }
            }
        }

        private (ReplicationEntityKind, byte[]) ParseEntityKind(string entity)
        {
            entity = (entity ?? "");
            // The expected form is kind:base32key, with the kind matched case-insensitively; null
            // or empty gives (0, null), abc with no colon throws E4738-07, and :KEY fails the enum
            // parse with E4738-04.
            string[] part = entity.Split(new char[] { ':' }, 2);
            if (2 == part.Length) // kind, key
            {
                if (!Enum.TryParse(part[0], true, out ReplicationEntityKind kind))
                {
                    throw new ArgumentException("E4738-04: CUBE method PULL invalid entity kind.");
                }
                byte[] key = (Base32Encoding.GetBytes(part[1]));
                return (kind, key);
            }
            else if (string.Empty == (part[0])) // anonymous key
            {
                return (0, null);
            }
            else throw new ArgumentException("E4738-07: CUBE method PULL bad entity indicator.");
        }

        private Task<Stream> GetContent(byte[] contentkey)
        {
            return Task.FromResult<Stream>(((DORLERIA.IStreamRepository)LSR).Get(contentkey, null));
        }
    }
}
