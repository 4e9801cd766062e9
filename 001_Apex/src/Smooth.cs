/*
 * Frame-rate-independent smoothing: one helper rescales a per-frame blend factor to the actual
 * frame time, and the others move a value toward a target with a critically damped spring whose
 * velocity the caller keeps between calls.
 */
using UnityEngine;

public class Smooth {

    private static float kMinSmoothTime = 0.01f;
    private static float kExpectedFrameRate = 60.0f;

    public static float timeCorrectPercentage( float percentage, float dt )
    {
        //make sure that percentage changes at the same speed on any framerate on average
        float speed = dt * kExpectedFrameRate;
        // Treats percentage as the blend for one 60 fps frame: with 0.1 and a dt of 1/30, speed is
        // 2 and the result is 1 - 0.9² = 0.19.
        return 1 - Mathf.Pow( 1 - percentage, speed );
    }

    public static void SmoothCD( ref float sourceVal, float targetVal, ref float velocity, float smoothTime, float dt )
    {
        float pos = sourceVal;
        float target = targetVal;
        float vel = velocity;

        target -= pos;
        pos += SmoothDeltaCD(target, ref vel, smoothTime, dt);

        velocity = vel;
        sourceVal = pos;
    }

    public static float SmoothDeltaCD(float change, ref float velocity, float smoothTime, float dt)
    {
        // The floor keeps omega finite. With smoothTime 0.5 and dt 0.1, omega is 4 and exp is
        // about 0.67, so from rest a change of 10 gives a velocity of about 10.7 and a step of
        // about 0.62.
        smoothTime = Mathf.Max(smoothTime, kMinSmoothTime);
        float omega = 2F / smoothTime;

        float x = omega * dt;
        float exp = 1F / Mathf.Exp(Mathf.Max(x, 0));

        float temp = (velocity - change * omega) * dt;
        velocity = (velocity - temp * omega) * exp;
        float delta = change + (temp - change) * exp;

        return delta;
    }

    public static void SmoothCD(ref Vector3 from, Vector3 to, ref Vector3 vel, float _smoothTime, float dt)
    {
        float smoothTime = Mathf.Max(_smoothTime, kMinSmoothTime);
        float omega = 2.0f / smoothTime;

        float x = omega * dt;
        float exp = 1.0f / Mathf.Exp(x);

        // Here change is from minus target, the opposite sign of the scalar version, and from is
        // assigned directly instead of a delta being returned.
        Vector3 change = from - to;
        Vector3 temp = (vel + omega * change) * dt;
        vel = (vel - omega * temp) * exp;
        from = to + (change + temp) * exp;
    }
}
