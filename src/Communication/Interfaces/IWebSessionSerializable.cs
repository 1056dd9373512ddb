namespace Communication.Interfaces
{
    /// <summary>
    /// Marks session data that may be persisted with the session; other values stay in memory.
    /// </summary>
    public interface IWebSessionSerializable
    {
    }
}
