// Stands in for the device's local notification service (what a notification plug-in hands the game's
// reminders to). It is not rebuilt: it records each notification scheduled, shows it in the log, and drops
// it when cancelled; nothing is shown to the user when its time comes.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotificationService
{
    public class Notification
    {
        public int Id;
        public string Title;
        public string Message;
        public DateTime FireTime;
    }

    /// <summary>The notifications scheduled and not cancelled, in the order they were scheduled.</summary>
    public static readonly List<Notification> Scheduled = new List<Notification>();

    public static void Schedule(int id, string title, string message, DateTime fireTime)
    {
        Scheduled.Add(new Notification { Id = id, Title = title, Message = message, FireTime = fireTime });
        Debug.Log("Notification " + id + " scheduled for " + fireTime.ToString("u") + ": " + title + ": " + message);
    }

    public static void Cancel(int id)
    {
        Scheduled.RemoveAll(notification => notification.Id == id);
    }
}
