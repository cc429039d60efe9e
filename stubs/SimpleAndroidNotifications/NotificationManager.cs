// Stand-in for Simple Android Notifications (Assets.SimpleAndroidNotifications): local notifications are recorded, not shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    /// <summary>
    /// The small icon a notification shows.
    /// </summary>
    public enum NotificationIcon
    {
        Message
    }

    /// <summary>
    /// One notification handed to the device, as recorded by the stand-in.
    /// </summary>
    public sealed class ScheduledNotification
    {
        public readonly int Id;
        public readonly TimeSpan Delay;
        public readonly DateTime FireTime;
        public readonly string Title;
        public readonly string Message;
        public readonly Color SmallIconColor;
        public readonly NotificationIcon SmallIcon;

        public ScheduledNotification(int id, TimeSpan delay, DateTime fireTime, string title, string message, Color smallIconColor, NotificationIcon smallIcon)
        {
            Id = id;
            Delay = delay;
            FireTime = fireTime;
            Title = title;
            Message = message;
            SmallIconColor = smallIconColor;
            SmallIcon = smallIcon;
        }
    }

    /// <summary>
    /// Keeps the notifications that are scheduled; nothing is shown.
    /// Engine.Reset() forgets them.
    /// </summary>
    public static class NotificationManager
    {
        private static readonly List<ScheduledNotification> s_scheduled = new List<ScheduledNotification>();
        private static int s_nextId = 1;

        static NotificationManager()
        {
            Engine.ResetCompleted += Forget;
        }

        /// <summary>
        /// Schedules a notification with the app's icon after the delay; returns its id.
        /// </summary>
        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon)
        {
            int id = s_nextId++;
            s_scheduled.Add(new ScheduledNotification(id, delay, DateTime.Now + delay, title, message, smallIconColor, smallIcon));
            return id;
        }

        public static void CancelAll()
        {
            s_scheduled.Clear();
        }

        private static void Forget()
        {
            s_scheduled.Clear();
            s_nextId = 1;
        }
    }
}
