using System;
using JsonFx.Json;
using System.Collections.Generic;

public class SessionTracker
{
    /// <summary>
    /// Sessions in days from the current year
    /// </summary>
    protected List<int> _sessions { get; set; }

    public int LastRecordedSession { get { return _sessions[_sessions.Count - 1]; } }

    public bool DailyRewardPending { get; protected set; }

    public int DailyLoginStreak { get; protected set; }

    public SessionTracker()
    {
        _sessions = new List<int>() { DateTime.UtcNow.DayOfYear };
        DailyRewardPending = false;
        DailyLoginStreak = 0;
    }

    public void RecordNewSession()
    {
        // Day of year resets each January, so a session in a new year looks earlier than the last
        // one; the streak and pending reward are cleared and this day starts the record again.
        if (DateTime.UtcNow.DayOfYear < LastRecordedSession)
        {
            DailyRewardPending = false;
            DailyLoginStreak = 0;
            _sessions = new List<int>() { DateTime.UtcNow.DayOfYear };
            return;
        }

        _sessions.Add(DateTime.UtcNow.DayOfYear);

        // The list always holds at least two entries here: one from the constructor or previous
        // trim, plus the one just added.
        int previousSession = _sessions[_sessions.Count - 2];

        // previous session was yesterday
        if(LastRecordedSession == (previousSession + 1))
        {
            DailyRewardPending = true;
            ++DailyLoginStreak;
            // Streak cycles 1 to 5; a sixth consecutive day wraps back to 1.
            DailyLoginStreak = (DailyLoginStreak > 5) ? 1 : DailyLoginStreak;
        }
        // one or more days were skipped, the streak starts over
        else if (LastRecordedSession > previousSession)
        {
            DailyRewardPending = false;
            DailyLoginStreak = 0;
        }

        // Only need the previous session, keep things tidy by removing this
        _sessions = _sessions.GetRange(_sessions.Count - 2, 2);
    }

    public void ConsumeDailyReward()
    {
        DailyRewardPending = false;
    }
}
