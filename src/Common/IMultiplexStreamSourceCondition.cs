namespace Common
{
    /// <summary>
    /// A stream that tells whether its content can be read now.
    /// </summary>
    public interface IMultiplexStreamSourceCondition
    {
        bool IsAvailable { get; }
    }
}
