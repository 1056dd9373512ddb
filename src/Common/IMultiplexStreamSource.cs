namespace Common
{
    /// <summary>
    /// A content that several <see cref="MultiplexReadStream"/> readers read at once, each at its
    /// own position.
    /// </summary>
    public interface IMultiplexStreamSource
    {
        /// <returns>The content length.</returns>
        long RegisterReader(MultiplexReadStream reader);

        void UnRegisterReader(MultiplexReadStream reader);

        int ReadAcquiredStream(long position, byte[] buffer, int offset, int count);
    }
}
