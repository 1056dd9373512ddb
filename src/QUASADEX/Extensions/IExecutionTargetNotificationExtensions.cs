#region Using Directives

using QUASADEX.Interfaces;
using QUASADEX.Commands.Session;
using QUASADEX.StereoTypes;

#endregion

namespace QUASADEX.Extensions
{
  /// <summary>
  /// Access to the notification manager and a way to send notifications through session commands.
  /// </summary>
  public static class IExecutionTargetNotificationExtensions
  {
    /// <summary>Gets the notification manager.</summary>
    /// <param name="et">The execution target.</param>
    /// <returns>Returns the notification manager.</returns>
    public static INotificationManager GetNotificationManager(this IExecutionTarget et)
    {
      return et.ExecuteExtract<INotificationManager>( new SessionNotifyManagerGetCommand() );
    }

    /// <summary>Sends a notification.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="source">The notification source.</param>
    /// <param name="intent">The stereotype of intent</param>
    /// <param name="contents">The content collection.</param>
    public static void SendNotification(
      this IExecutionTarget et, object source, NotificationStereoType intent, params object[] contents)
    {
      // The short overload always sends a non-urgent notification.
      et.SendNotification(source, false, intent, contents);
    }

    /// <summary>Sends a notification.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="source">The notification source.</param>
    /// <param name="urgent">Distinguishes if urgent.</param>
    /// <param name="intent">The stereotype of intent.</param>
    /// <param name="contents">The contents.</param>
    public static void SendNotification(
      this IExecutionTarget et, object source, bool urgent, NotificationStereoType intent, params object[] contents)
    {
      // A single intent is wrapped into a one-element array; the contents array is passed as
      // given.
      var notice = new SessionNotifyWriteCommand
      {
        Source = source,
        Contents = contents,
        Intents = new NotificationStereoType[] { intent },
        Urgent = urgent
      };
      et.Execute(notice, null);
    }
  }
}
