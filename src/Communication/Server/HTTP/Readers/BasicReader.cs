/*
 * Reads a request body of known length. Each ProcessData call passes at most the bytes still
 * expected to the callback, moves the caller's offset past them and counts down until nothing
 * remains.
 */
using Communication.Server.HTTP.Implementation;
using System;

namespace Communication.Server.HTTP.Readers
{
    public class BasicReader : HttpContentReader
    {
        private int _contentlength;
        private int _remaining;

        public BasicReader(HttpLocalRequest request)
        {
            _remaining = _contentlength = request.ContentLength;
            ProcessBytes = (buffer, offset, bytes) => request.ProcessContent(buffer, offset, bytes);
        }

        public BasicReader(int bytes, Action<byte[], int, int> process)
        {
            _remaining = _contentlength = bytes;
            ProcessBytes = process;
        }

        /// <summary>
        /// A zero or negative length makes the reader complete before any data arrives.
        /// </summary>
        public override bool IsCompleted => (_remaining <= 0);

        public Action<byte[], int, int> ProcessBytes { get; set; }

        public override void ProcessData(byte[] buffer, ref int offset, int bytes)
        {
            // Limit the bytes to be processed to the bytes actually available.
            bytes = Math.Min(bytes, _remaining);

            // Process the remaining bytes.
            ProcessBytes(buffer, offset, bytes);

            // Modify the processing counters.
            offset += bytes;
            _remaining -= bytes;
        }
    }
}
