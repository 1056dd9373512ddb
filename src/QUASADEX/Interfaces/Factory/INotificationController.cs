namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the notification commands of an execution target.
    /// </summary>
    public interface INotificationController
    {
    }
}
