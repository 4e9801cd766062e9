/*
 * Exercises StatTracker at startup, logging an int and a TimeSpan stat before and after changing
 * them.
 */
using UnityEngine;
using System;

public class Belronix : BaseScript
{
    //Called once after all objects are initialized
    void Start()
    {
        StatTracker tracker = new StatTracker();
        tracker.SetStat("testInt", 3);
        tracker.SetStat("testSpan", new TimeSpan(1, 1, 1));

        Debug.Log(tracker.GetStat<int>("testInt"));
        Debug.Log(tracker.GetStat<TimeSpan>("testSpan"));

        tracker.SetStat("testInt", 1);
        // 01:01:02 is above the stored 01:01:01, so the span is replaced; the second pair of logs
        // shows 1 and 01:01:02.
        tracker.SetStatIfHigher("testSpan", new TimeSpan(1, 1, 2));

        Debug.Log(tracker.GetStat<int>("testInt"));
        Debug.Log(tracker.GetStat<TimeSpan>("testSpan"));
    }
}
