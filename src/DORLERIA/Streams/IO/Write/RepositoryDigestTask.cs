/*
 * Computes a digest over a whole source stream by copying it asynchronously into a digest stream,
 * then stores the digest in the write result and completes the task.
 */
using System;
using System.IO;

using DORLERIA.Streams.Abstract;

using Common;

using Security.Streams;

namespace DORLERIA.Streams.IO.Write 
{
    public class RepositoryDigestTask : RepositoryWriteTask
    {
        private Stream Source { get; }
        private SHA256DigestWriteStream Destination { get; set; }

        public RepositoryDigestTask(Stream source)
        {
            Source = source;
        }

        public override void Begin() 
        {
            try 
            {
                Destination = new SHA256DigestWriteStream(null);

                // The source must be at position 0 so the digest covers all of it; otherwise Check
                // throws and the catch completes the task with that error.
                Check(Source.Position == 0);
                Source.CopyToAsync(Destination).ContinueWith(t => DigestCompleted(t.Exception));
            }
            catch (Exception e) {
                SetComplete(e);
            }
        }

        private void DigestCompleted(Exception error)
        {
            if (error == null){
                Result.Digest = Destination.GetDigest();

                Trace(Verbose,$"M4258-20: digest computed {Result.Digest.To20String()} " +
                              $"over {Destination.GetComputedLength()} bytes " +
                              $"from [{Source}] length {Source.Length}");
            }

            SetComplete(error);
        }
    }
}
