// Stands in for HOTween (Holoville.HOTween.HOTween): starts tweens and kills them. The tweens run on the
// frame loop, in the Update of a "HOTween" object that lives through level loads, on scaled time, or on
// unscaled time when their UpdateType says TimeScaleIndependentUpdate (so they go on while timeScale is 0).
using System.Collections.Generic;
using UnityEngine;

namespace Holoville.HOTween
{
    public static class HOTween
    {
        private static readonly List<Tweener> s_tweens = new List<Tweener>();
        private static Updater s_updater;

        /// <summary>Starts a tween of the target's properties named in parms, from their current values to the given ones.</summary>
        public static Tweener To(object target, float duration, TweenParms parms)
        {
            if (s_updater == null)
            {
                s_tweens.Clear();
                var go = new GameObject("HOTween");
                Object.DontDestroyOnLoad(go);
                s_updater = go.AddComponent<Updater>();
            }
            var tween = new Tweener(target, duration, parms);
            s_tweens.Add(tween);
            return tween;
        }

        /// <summary>Stops the tween given, or every tween of the target given; returns how many were stopped.</summary>
        public static int Kill(object target)
        {
            int killed = 0;
            foreach (var tween in s_tweens.ToArray())
            {
                if (tween == target || ReferenceEquals(tween.m_target, target))
                {
                    tween.m_killed = true;
                    s_tweens.Remove(tween);
                    killed++;
                }
            }
            return killed;
        }

        private sealed class Updater : MonoBehaviour
        {
            private float _lastRealtime;

            private void Start()
            {
                _lastRealtime = Time.realtimeSinceStartup;
            }

            private void Update()
            {
                float realDelta = Time.realtimeSinceStartup - _lastRealtime;
                _lastRealtime = Time.realtimeSinceStartup;
                foreach (var tween in s_tweens.ToArray())
                {
                    if (tween.m_killed)
                    {
                        continue;
                    }
                    float delta = tween.m_parms.m_updateType == UpdateType.TimeScaleIndependentUpdate ? realDelta : Time.deltaTime;
                    if (tween.Advance(delta))
                    {
                        s_tweens.Remove(tween);
                    }
                }
            }
        }
    }
}
