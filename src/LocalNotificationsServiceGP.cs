/*
 * Android implementation of the local notifications interface, built on
 * SimpleAndroidNotifications.
 */
using System;
using UnityEngine;
using Assets.SimpleAndroidNotifications;

public class LocalNotificationsServiceGP : MonoBehaviour, ILocalNotificationsService
{
    public void ScheduleNotification(DateTime dateTime, string notificationBody)
    {
        // The delay is the target time minus DateTime.Now in local time. For example, a target two
        // hours ahead gives 7200 seconds, and a past target gives a negative span. The title is
        // always "Notification".
        NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(dateTime.Subtract(DateTime.Now).TotalSeconds), "Notification",
            notificationBody, new Color(0, 0.6f, 1), NotificationIcon.Message);
    }

    public void CancelAllNotifications()
    {
        NotificationManager.CancelAll();
    }
}
