using System.Collections.Generic;
using ClientSDK.Renrevel;

/// <summary>
/// Takes the game's counters (kills, waves, crafting, ...) to the achievements that count them: the
/// account's log records the progress, an unlock is tracked, and the networks hear of each change.
/// </summary>
public static class AchievementTracker
{
    public static void Record(string counter, int value)
    {
        if (Account.Instance == null)
        {
            return;
        }

        AchievementLog log = Account.Instance.PublicData.AchievementLog;
        List<AchievementSpec> specs = DataCache.Find<AchievementSpec>().ToList();
        foreach (AchievementSpec spec in specs)
        {
            if (spec.Counter != counter)
            {
                continue;
            }

            AchievementRecord record = log.GetRecord(spec.Id);
            bool wasUnlocked = record != null && record.Unlocked;
            int oldProgress = record != null ? record.Progress : 0;

            log.RecordProgress(spec, value);

            // RecordProgress answers "unlocked" on every call; only a change is passed on.
            record = log.GetRecord(spec.Id);
            if (record == null || (record.Unlocked == wasUnlocked && record.Progress == oldProgress))
            {
                continue;
            }

            if (record.Unlocked && !wasUnlocked)
            {
                Analytics.TrackAchievementUnlocked(spec);
            }
            BaseJalvoZa<ServerMessage, Account>.Instance.ReportProgress(spec, record.Progress, record.Unlocked);
            AccountManager.ScheduleAccountSave();
        }
    }
}
