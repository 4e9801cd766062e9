/*
 * Keeps one record per achievement id and updates it from progress reports. RecordProgress finds
 * the record by spec id, creating it through AddRecord when it is absent. It then raises progress
 * without ever lowering it, keeps the unlocked flag set once set, and stamps server time on the
 * first unlock or on any gain.
 */
using System;
using System.Collections.Generic;

public class AchievementLog
{
    public Dictionary<string, AchievementRecord> Achievements;

    public AchievementLog()
    {
        Achievements = new Dictionary<string, AchievementRecord>();
    }

    // Return true if achievement is unlocked
    public bool RecordProgress(AchievementSpec spec, int progress)
    {
        bool wasUnlocked = false;
        bool isUnlocked = (progress >= spec.Goal);

        // Non-incremental specs below their goal leave no record at all; for them only reaching
        // the goal creates one.
        if (isUnlocked || spec.Incremental)
        {
            AchievementRecord record;
            if (!Achievements.TryGetValue(spec.Id, out record))
            {
                record = AddRecord(spec);
            }

            wasUnlocked = record.Unlocked;
            int oldProgress = record.Progress;

            // Progress never goes down and unlock is sticky: reporting 3 after 5 keeps 5, and an
            // unlocked record stays unlocked.
            record.Progress = Math.Max(progress, record.Progress);
            record.Unlocked = isUnlocked || wasUnlocked;

            if (!wasUnlocked && record.Unlocked)
            {
                record.FirstUnlocked = ClientSDK.Utils.DateUtils.ServerTime;
                record.LastUpdated = ClientSDK.Utils.DateUtils.ServerTime;
            }
            else if (record.Progress > oldProgress)
            {
                record.LastUpdated = ClientSDK.Utils.DateUtils.ServerTime;
            }
        }

        // Reports this call's progress against the goal, not the stored flag: an already unlocked
        // record given 2 of a goal of 5 returns false.
        return isUnlocked;
    }

    public AchievementRecord GetRecord(string id)
    {
        if (Achievements.ContainsKey(id))
        {
            return Achievements[id];
        }

        return null;
    }

    public AchievementRecord AddRecord(AchievementSpec spec)
    {
        AchievementRecord record = GetRecord(spec.Id);

        if (record == null)
        {
            record = new AchievementRecord(spec);
            Achievements.Add(spec.Id, record);
        }

        return record;
    }
}

public class AchievementRecord
{
    public AchievementRecord() { }

    public AchievementRecord(AchievementSpec spec)
    {
        this.Id = spec.Id;
        // MaxValue and MinValue stand for never unlocked and never updated until RecordProgress
        // stamps real times.
        this.FirstUnlocked = DateTime.MaxValue;
        this.LastUpdated = DateTime.MinValue;
    }

    public string Id { get; set; }

    public bool Unlocked { get; set; }
    public int Progress { get; set; }
    public DateTime FirstUnlocked { get; set; }
    public DateTime LastUpdated { get; set; }
}
