namespace Common
{
    /// <summary>
    /// Reads the numbers and buffers of an NB encoded content.
    /// </summary>
    public interface INBReader
    {
        long ReadNumber();

        byte[] ReadBuffer(long bytelength);
    }
}
