namespace Communication.Interfaces
{
    /// <summary>
    /// Marks the session item that carries the session's authenticated principal.
    /// </summary>
    public interface IWebSessionPrincipalItem
    {
    }
}
