namespace Common
{
    /// <summary>
    /// Writes the numbers and buffers of an NB encoded content.
    /// </summary>
    public interface INBWriter
    {
        void WriteNumber(long number);

        void WriteBuffer(byte[] buffer);
    }
}
