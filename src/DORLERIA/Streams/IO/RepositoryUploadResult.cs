using System;

namespace DORLERIA.Streams.IO
{
    /// <summary>
    /// Outcome of uploading one stream to a repository.
    /// </summary>
    public class RepositoryUploadResult
    {
        public byte[] StreamKey { get; set; }

        /// <summary>
        /// True once the stream is stored in the repository.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// True when the stream's content was found in the local stream repository.
        /// </summary>
        public bool FoundInLSR { get; set; }

        /// <summary>
        /// Null on success.
        /// </summary>
        public Exception Error { get; set; }
    }
}
