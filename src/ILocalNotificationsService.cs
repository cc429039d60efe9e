using System;

/// <summary>
/// Schedules and cancels the game's local (device) notifications. LocalNotificationsServiceGP is the
/// Google Play implementation.
/// </summary>
public interface ILocalNotificationsService
{
    /// <summary>
    /// Schedules a notification showing notificationBody at the given local time.
    /// </summary>
    void ScheduleNotification(DateTime dateTime, string notificationBody);

    /// <summary>
    /// Cancels every notification this app has scheduled.
    /// </summary>
    void CancelAllNotifications();
}
