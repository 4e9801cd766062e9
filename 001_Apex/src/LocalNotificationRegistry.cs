/*
 * Schedules the game's local reminders and keeps a log of when each typed reminder falls due. Each
 * schedule helper passes a NotificationType, text and a UTC due time to AddNotification. That
 * cancels any reminder under the same numeric key, hands the new one to LocalNotificationService
 * and records the due ticks under the type's string form. The log is cached in a static
 * dictionary, loaded lazily from LocalStorage and saved back after every change.
 * GetSentNotifications reads the log to report which reminders have passed and drops them from it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using ClientSDK.Utils;

public class LocalNotificationRegistry
{
    /// <summary>
    /// The integer Key doubles as the device notification id, so with replace set each type has one
    /// pending reminder at most; ToString of the type is the log key.
    /// </summary>
    public class NotificationType : IntegerEnum
    {
        public static readonly NotificationType NONE = new NotificationType(0, "NONE");
        public static readonly NotificationType D1 = new NotificationType(1, "D1");
        public static readonly NotificationType D2 = new NotificationType(2, "D2");
        public static readonly NotificationType D3 = new NotificationType(3, "D3");
        public static readonly NotificationType D4 = new NotificationType(4, "D4");
        public static readonly NotificationType D5 = new NotificationType(5, "D5");
        public static readonly NotificationType D6 = new NotificationType(6, "D6");
        public static readonly NotificationType D7 = new NotificationType(7, "D7");
        public static readonly NotificationType D2_RE = new NotificationType(8, "D2_RE");
        public static readonly NotificationType D4_RE = new NotificationType(9, "D4_RE");
        public static readonly NotificationType D7_RE = new NotificationType(10, "D7_RE");
        public static readonly NotificationType Daily = new NotificationType(11, "Daily");
        public static readonly NotificationType BiWeekly = new NotificationType(12, "BiWeekly");
        public static readonly NotificationType Quests = new NotificationType(100, "Quests");
        public static readonly NotificationType AvatarRecovery = new NotificationType(200, "AvatarRecovery");

        private NotificationType(int key, string name) : base(key, name) { }

        /// <summary>
        /// The attribute lets JsonFx rebuild a NotificationType from a stored integer through this
        /// lookup.
        /// </summary>
        [JsonFx.Json.JsonFactoryMethod]
        public new static NotificationType FindByKey(int key)
        {
            return FindByKey<NotificationType>(key);
        }
        
        public new static NotificationType[] Values
        {
            get { return GetEnumValues<NotificationType>(); }
        }
    }

    public enum LocalNotifications
    {
        NONE
    }

    /// <summary>
    /// A reminder on each of a new player's first seven days, one to seven days from now.
    /// </summary>
    public static void ScheduleNewUserDailies()
    {
        // Every call passes replace, so calling this again moves each reminder to one to seven
        // days after the new call instead of stacking duplicates.
        AddNotification(NotificationType.D1, TITLE, "Your party made it through the night. Come back and hold the line!", DateTime.UtcNow.AddDays(1), true);
        AddNotification(NotificationType.D2, TITLE, "The zombiens are gathering. Your heroes are waiting for you.", DateTime.UtcNow.AddDays(2), true);
        AddNotification(NotificationType.D3, TITLE, "Craft a trap or two and see how long you can survive.", DateTime.UtcNow.AddDays(3), true);
        AddNotification(NotificationType.D4, TITLE, "New heroes are hiding behind locked doors. Go and find them!", DateTime.UtcNow.AddDays(4), true);
        AddNotification(NotificationType.D5, TITLE, "Can you beat today's daily challenge?", DateTime.UtcNow.AddDays(5), true);
        AddNotification(NotificationType.D6, TITLE, "The dead are still walking. Your party needs a leader!", DateTime.UtcNow.AddDays(6), true);
        AddNotification(NotificationType.D7, TITLE, "A week of survival! Come back and beat your best score.", DateTime.UtcNow.AddDays(7), true);
    }

    /// <summary>
    /// Reminders 2, 4 and 7 days from now, to bring a player back who stops playing.
    /// </summary>
    public static void ScheduleRecaptures()
    {
        // The recapture types have their own keys, 8 to 10, so they sit alongside the new-user
        // reminders for days 2, 4 and 7 instead of replacing them.
        AddNotification(NotificationType.D2_RE, TITLE, "The zombiens are back. Your party needs you!", DateTime.UtcNow.AddDays(2), true);
        AddNotification(NotificationType.D4_RE, TITLE, "Your heroes are holding out without you. Come back and fight!", DateTime.UtcNow.AddDays(4), true);
        AddNotification(NotificationType.D7_RE, TITLE, "A week without you and the zombiens are everywhere. Come back!", DateTime.UtcNow.AddDays(7), true);
    }

    public static void ScheduleDaily()
    {
        // Replace keeps a single pending daily reminder, and each call pushes it to one day from
        // now.
        AddNotification(NotificationType.Daily, TITLE, "A new daily challenge is waiting for you.", DateTime.UtcNow.AddDays(1), true);
    }

    public static void ScheduleBiWeekly()
    {
        // Fourteen days ahead; a repeat call replaces the earlier one.
        AddNotification(NotificationType.BiWeekly, TITLE, "The zombiens have grown stronger. Can you survive them?", DateTime.UtcNow.AddDays(14), true);
    }

    private const string TITLE = "Zombiens";
    private const string LOG_KEY = "LocalNotificationLogKey";
    /// <summary>
    /// Null until first read. Afterwards it maps each type's string to its due time as DateTime
    /// ticks.
    /// </summary>
    private static Dictionary<string, long> _pendingNotifications = null;

    /// <summary>
    /// Hands the notification to the device for the time given (UTC); replace drops one already
    /// scheduled under the same id.
    /// </summary>
    public static void AddNotification(int id, string title, string message, DateTime scheduledFor, bool replace)
    {
        if (replace)
        {
            CancelNotification(id);
        }
        LocalNotificationService.Schedule(id, title, message, scheduledFor);
    }
    public static void AddNotification(NotificationType id, string title, string message, DateTime scheduledFor, bool replace)
    {
        AddNotification(id.Key, title, message, scheduledFor, replace);
        // Only this typed overload writes the log; reminders scheduled with a bare integer id are
        // never reported by GetSentNotifications.
        LogNotification(id, scheduledFor);
    }

    public static List<string> GetSentNotifications()
    {
        var sentIds = new List<string>();
        // Forces the lazy load, so a new session sees the log that an earlier session saved.
        _pendingNotifications = GetPendingNotifs();

        List<KeyValuePair<string, long>> sortedList = new List<KeyValuePair<string, long>>();

        // Insertion sort by due ticks. Each entry goes before the first entry due strictly later,
        // so the list runs earliest first and equal times keep their read order.
        foreach (var p in _pendingNotifications)
        {
            if (sortedList.Count == 0)
            {
                sortedList.Add(p);
            }
            else
            {
                int at = sortedList.Count;
                for (int i = 0; i < sortedList.Count; i++)
                {
                    if (sortedList[i].Value > p.Value)
                    {
                        at = i;
                        break;
                    }
                }

                if (at == sortedList.Count)
                {
                    sortedList.Add(p);
                }
                else
                {
                    sortedList.Insert(at, p);
                }
            }
        }

        foreach (var kvp in sortedList)
        {
            // new DateTime(ticks) has no UTC kind, but DateTime comparison uses ticks alone, so it
            // still lines up with UtcNow. For example, a reminder logged one day ahead counts as
            // sent once a full day has passed.
            DateTime scheduledTime = new DateTime(kvp.Value);

            if (DateTime.UtcNow > scheduledTime)
            {
                sentIds.Add(kvp.Key);
            }
        }

        // Passed entries are removed from the log and the log is saved, so each reminder is
        // reported as sent by one call only.
        foreach (var sentId in sentIds)
        {
            _pendingNotifications.Remove(sentId);
        }

        LocalStorage.Instance.StoreObject(LOG_KEY, _pendingNotifications);

        // Type names of passed reminders, earliest due first; an empty list when none have passed.
        return sentIds;
    }

    private static void LogNotification(NotificationType type, DateTime scheduledFor)
    {
        _pendingNotifications = GetPendingNotifs();

        // Keeps one entry per type: rescheduling overwrites the earlier due time.
        if (_pendingNotifications.ContainsKey(type.ToString()))
        {
            _pendingNotifications[type.ToString()] = scheduledFor.Ticks;
        }
        else
        {
            _pendingNotifications.Add(type.ToString(), scheduledFor.Ticks);
        }

        LocalStorage.Instance.StoreObject(LOG_KEY, _pendingNotifications);
    }

    private static Dictionary<string, long> GetPendingNotifs()
    {
        // Storage is read at most once per run; a missing key or a null load leaves an empty log.
        if (_pendingNotifications == null)
        {
            if (LocalStorage.Instance.HasKey(LOG_KEY))
            {
                _pendingNotifications = LocalStorage.Instance.LoadObject<Dictionary<string, long>>(LOG_KEY);
            }

            if (_pendingNotifications == null)
            {
                _pendingNotifications = new Dictionary<string, long>();
            }
        }

        return _pendingNotifications;
    }

    public static void CancelNotification(NotificationType notificationType)
    {
        CancelNotification(notificationType.Key);
    }

    public static void CancelNotification(int id)
    {
        // Cancelling leaves the log untouched, so a cancelled typed reminder is still reported as
        // sent once its logged time passes.
        LocalNotificationService.Cancel(id);
    }


   
}
