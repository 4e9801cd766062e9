// Stands in for HOTween's ease types and easing equations (Holoville.HOTween, Holoville.HOTween.Core.Easing):
// the eases the game names, as the usual Penner equations of (time, start value, change, duration).
using System;

namespace Holoville.HOTween
{
    public enum EaseType
    {
        Linear,
        EaseOutSine,
        EaseInCubic,
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
    }

    public enum UpdateType
    {
        /// <summary>Runs in Update on scaled time: stops while Time.timeScale is 0.</summary>
        Update,
        /// <summary>Runs in Update on unscaled time: goes on while Time.timeScale is 0.</summary>
        TimeScaleIndependentUpdate,
    }

    /// <summary>A float eased from a start to an end value over a duration, read at any elapsed time.</summary>
    public class TweenVar
    {
        private readonly float _start;
        private readonly float _end;
        private readonly float _duration;
        private readonly EaseType _ease;

        public TweenVar(float startValue, float endValue, float duration, EaseType easeType)
        {
            _start = startValue;
            _end = endValue;
            _duration = duration;
            _ease = easeType;
        }

        /// <summary>The value at the elapsed time (held at the end value past the duration).</summary>
        public float Update(float elapsed)
        {
            return _start + (_end - _start) * Core.Easing.Ease.Ratio(_ease, elapsed, _duration);
        }
    }
}

namespace Holoville.HOTween.Core.Easing
{
    internal static class Ease
    {
        /// <summary>How far along (0 at the start, 1 at the end) the ease is at time t of duration d.</summary>
        internal static float Ratio(EaseType ease, float t, float d)
        {
            if (d <= 0f || t >= d)
            {
                return 1f;
            }
            t = Math.Max(t, 0f);
            switch (ease)
            {
                case EaseType.EaseOutSine:
                    return Sine.EaseOut(t, 0f, 1f, d, 0f, 0f);
                case EaseType.EaseInCubic:
                    return Cubic.EaseIn(t, 0f, 1f, d, 0f, 0f);
                default:
                    return t / d;
            }
        }
    }

    public static class Sine
    {
        public static float EaseOut(float time, float startValue, float changeValue, float duration, float overshootOrAmplitude, float period)
        {
            return changeValue * (float)Math.Sin(time / duration * (Math.PI / 2)) + startValue;
        }
    }

    public static class Cubic
    {
        public static float EaseIn(float time, float startValue, float changeValue, float duration, float overshootOrAmplitude, float period)
        {
            time /= duration;
            return changeValue * time * time * time + startValue;
        }
    }

    public static class Bounce
    {
        public static float EaseOut(float time, float startValue, float changeValue, float duration, float overshootOrAmplitude, float period)
        {
            time /= duration;
            if (time < 1f / 2.75f)
            {
                return changeValue * (7.5625f * time * time) + startValue;
            }
            if (time < 2f / 2.75f)
            {
                time -= 1.5f / 2.75f;
                return changeValue * (7.5625f * time * time + 0.75f) + startValue;
            }
            if (time < 2.5f / 2.75f)
            {
                time -= 2.25f / 2.75f;
                return changeValue * (7.5625f * time * time + 0.9375f) + startValue;
            }
            time -= 2.625f / 2.75f;
            return changeValue * (7.5625f * time * time + 0.984375f) + startValue;
        }
    }
}
