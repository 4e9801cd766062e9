/*
 * A coroutine can yield a WaitForTime to pause for real seconds, unaffected by Time.timeScale:
 * each MoveNext adds the real time since the previous call, and the wait ends once the total
 * reaches the target.
 */
using UnityEngine;

using System.Collections;

/// <summary>
/// Yield instruction that waits for a span of real time.
/// </summary>
public class WaitForTime : IEnumerator {
    private float _seconds;
    private float _time;
    private float _last;

    public WaitForTime(float seconds) {
        _time = seconds;
        // The clock starts at construction, so time before the yield counts too.
        _last = Time.realtimeSinceStartup;
    }

    public static WaitForTime Seconds(float seconds) {
        return new WaitForTime(seconds);
    }

    public static WaitForTime Milliseconds(float mils) {
        return new WaitForTime(mils / 1000.0f);
    }

    public static WaitForTime Minutes(float minutes) {
        return new WaitForTime(minutes * 60.0f);
    }

    #region IEnumerator implementation

    public bool MoveNext() {
        var cur = Time.realtimeSinceStartup;
        _seconds += cur - _last;
        _last = cur;

        return _seconds < _time;
    }

    public void Reset() {
        _last = Time.realtimeSinceStartup;
        _seconds = 0.0f;
    }

    public object Current {
        get { return _seconds; }
    }

    #endregion
}
