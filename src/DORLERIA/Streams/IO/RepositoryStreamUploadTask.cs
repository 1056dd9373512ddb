using DORLERIA.Repositories;
using DORLERIA.Repositories.Data;
using Common;
using Security.Context;
using System;
using System.IO;
using System.Threading.Tasks;

namespace DORLERIA.Streams.IO
{
    /// <summary>
    /// Uploads one stream from the local stream repository (LSR) to a repository.
    /// </summary>
    internal class RepositoryStreamUploadTask
    {
        private readonly IRepositoryLocator _repository;
        private readonly byte[] _streamkey;
        private readonly ISecurityContext _security;
        private readonly bool _reporterrors;
        private readonly RepositoryRetentionParameters _retention;

        /// <summary>
        /// With reporterrors a failure is returned in the result; otherwise the task faults.
        /// </summary>
        public RepositoryStreamUploadTask(IRepositoryLocator repository, byte[] streamkey, ISecurityContext security, bool reporterrors = false, RepositoryRetentionParameters retention = null)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _streamkey = streamkey ?? throw new ArgumentNullException(nameof(streamkey));
            _security = security;
            _reporterrors = reporterrors;
            _retention = retention;
        }

        public override string ToString() => GetType().Name + "(" + DigestFormatter.To20String(_streamkey) + ")";

        public Task<RepositoryUploadResult> Start() => Task.Run(Work);

        private async Task<RepositoryUploadResult> Work()
        {
            var result = new RepositoryUploadResult { StreamKey = _streamkey };
            try
            {
                var lsr = RepositoryManager.Instance.LocalStreamCache;
                result.FoundInLSR = lsr.Head(_streamkey);
                if (!result.FoundInLSR)
                {
                    throw new FileNotFoundException($"E4930-11: stream {DigestFormatter.To20String(_streamkey)} not found in [{lsr}].");
                }

                _repository.GetRepositoryService<IStreamRepositoryAsync>(out var destination, _security);
                using (var source = lsr.Get(_streamkey))
                {
                    var digest = await destination.Put(source, _retention);
                    if (!new ByteArrayComparer().Equals(digest, _streamkey))
                    {
                        throw new InvalidDataException($"E4930-12: upload of {this} to [{_repository.Location}] stored another digest.");
                    }
                }

                result.Success = true;
            }
            catch (Exception x) when (_reporterrors)
            {
                result.Error = x;
            }

            return result;
        }
    }
}
