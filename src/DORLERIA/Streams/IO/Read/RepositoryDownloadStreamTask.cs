using System;
using System.IO;
using DORLERIA.Extensions;
using DORLERIA.Repositories;
using Common;

namespace DORLERIA.Streams.IO.Read
{
    /// <summary>
    /// Retrieves a stream from a remote repository, releasing the
    /// downloaded content once the transfer has completed.
    /// </summary>
    class RepositoryDownloadStreamTask : Abstract.RepositoryReadTask
    {
        #region Properties

        /// <summary>
        /// The remote repository from which the content is retrieved.
        /// </summary>
        protected IRepositoryLocator Repository { get; }

        /// <summary>
        /// The required property identifies the content to be retrieved from the repository.
        /// </summary>
        protected byte[] StreamKey { get; }

        #endregion Properties

        #region Construction

        public RepositoryDownloadStreamTask(IRepositoryLocator repository, byte[] streamkey)
        {
            // Local repositories are refused; this task only serves remote retrieval.
            Check(!repository.IsLocalRepository(), "E4313-08: remote repository required.");
            Repository = repository;
            StreamKey = streamkey;
        }

        #endregion Construction
        public override void Begin()
        {
            // The download runs without being awaited; completion is signalled through
            // SetComplete.
            DownloadAsync();
        }

        private async void DownloadAsync()
        {
            Stream content = null;
            Exception error = null;

            try
            {
                Repository.GetRepositoryService(out IStreamRepositoryAsync repository, Manager.DefaultSecurity);
                content = await repository.Get(StreamKey);
                Trace(Verbose, "M5016-10: stream " + StreamKey.To20String() + " downloaded from " + Repository.Location + ".");
            }
            catch (Exception e)
            {
                error = e;
                Warning(ShowWarnings, "W5015-16: stream " + StreamKey.To20String() + 
                    " repository " + Repository.Location.Quote() + " download error:", e);
            }
            finally { content?.Dispose(); }

            SetComplete(error);
        }
    }
}
