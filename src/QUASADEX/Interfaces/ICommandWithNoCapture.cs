namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A command whose result is not captured by the session.
    /// </summary>
    public interface ICommandWithNoCapture
    {
    }
}
