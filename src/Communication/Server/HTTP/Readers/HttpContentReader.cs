/*
 * Body readers consume bytes, advance the ref offset, and report completion through IsCompleted.
 */
namespace Communication.Server.HTTP.Readers
{
    public abstract class HttpContentReader
    {
        public abstract bool IsCompleted { get; }

        public abstract void ProcessData(byte[] buffer, ref int j, int bytes);
    }
}
