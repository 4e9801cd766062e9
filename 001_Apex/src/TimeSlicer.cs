/*
 * Tracks a real-time budget: CheckAndReset returns true once the allotment has passed since the
 * last reset, and then restarts the timer.
 */
using UnityEngine;

public class TimeSlicer {

    private float _allotment;
    private float _start;
    private float _currentAllotment;

    public TimeSlicer(float allotment) {
        _allotment = allotment;
        Reset();
    }

    public bool CheckAndReset() {
        // Uses unscaled real time. For example, an allotment of 0.05 with 0.06 elapsed leaves
        // -0.01, which triggers a reset.
        _currentAllotment = _allotment - (Time.realtimeSinceStartup - _start);
        bool reset = _currentAllotment <= 0;
        if (reset) {
            Reset();
        }

        return reset;
    }

    private void Reset() {
        _start = Time.realtimeSinceStartup;
        _currentAllotment = _allotment;
    }
}
