// Stands in for HOTween's tween (Holoville.HOTween: Tweener, TweenParms; Holoville.HOTween.Core: TweenEvent):
// it moves the named properties or fields of its target from their values when it starts to the values
// given, over its duration, with the ease, delay, loops and callbacks that its TweenParms set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using Holoville.HOTween.Core.Easing;
using UnityEngine;

namespace Holoville.HOTween
{
    /// <summary>What a tween does: the properties it moves and how (a chain of settings).</summary>
    public class TweenParms
    {
        internal readonly List<KeyValuePair<string, object>> m_props = new List<KeyValuePair<string, object>>();
        internal EaseType m_ease = EaseType.EaseOutSine;
        internal float m_delay;
        internal int m_loops = 1;
        internal LoopType m_loopType = LoopType.Restart;
        internal UpdateType m_updateType = Holoville.HOTween.UpdateType.Update;
        internal Action<TweenEvent> m_onUpdate;
        internal Action m_onComplete;

        /// <summary>Moves the property or field of that name to the end value.</summary>
        public TweenParms Prop(string propertyName, object endValue)
        {
            m_props.Add(new KeyValuePair<string, object>(propertyName, endValue));
            return this;
        }

        public TweenParms Ease(EaseType easeType)
        {
            m_ease = easeType;
            return this;
        }

        public TweenParms Delay(float delay)
        {
            m_delay = delay;
            return this;
        }

        /// <summary>Plays the tween that many times (-1: for ever); Yoyo plays every other loop backwards.</summary>
        public TweenParms Loops(int loops, LoopType loopType)
        {
            m_loops = loops;
            m_loopType = loopType;
            return this;
        }

        public TweenParms UpdateType(UpdateType updateType)
        {
            m_updateType = updateType;
            return this;
        }

        public TweenParms OnUpdate(Action<TweenEvent> callback)
        {
            m_onUpdate = callback;
            return this;
        }

        public TweenParms OnComplete(Action callback)
        {
            m_onComplete = callback;
            return this;
        }
    }

    /// <summary>A running tween: HOTween's frame updater advances it until it completes or is killed.</summary>
    public class Tweener
    {
        private sealed class Property
        {
            public MemberInfo Member;
            public Type Type;
            public object From;
            public object To;
        }

        private readonly List<Property> _properties = new List<Property>();
        private readonly float _duration;
        private float _delayLeft;
        private float _elapsed;
        private int _completedLoops;
        private bool _started;

        internal readonly object m_target;
        internal readonly TweenParms m_parms;
        internal bool m_killed;

        internal Tweener(object target, float duration, TweenParms parms)
        {
            m_target = target;
            m_parms = parms;
            _duration = duration;
            _delayLeft = parms.m_delay;
            foreach (var prop in parms.m_props)
            {
                var type = target.GetType();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                MemberInfo member = type.GetProperty(prop.Key, flags);
                Type memberType = (member as PropertyInfo)?.PropertyType;
                if (member == null)
                {
                    member = type.GetField(prop.Key, flags);
                    memberType = (member as FieldInfo)?.FieldType;
                }
                if (member == null)
                {
                    Debug.LogWarning("HOTween: " + type.Name + " has no property or field named " + prop.Key);
                    continue;
                }
                var to = prop.Value;
                if (to != null && to.GetType() != memberType && to is IConvertible && memberType.IsPrimitive)
                {
                    to = Convert.ChangeType(to, memberType);
                }
                _properties.Add(new Property { Member = member, Type = memberType, To = to });
            }
        }

        /// <summary>True once the last loop has played to its end.</summary>
        public bool isComplete { get; private set; }

        /// <summary>Yield it (through StartCoroutine) to wait until the tween completes or is killed.</summary>
        public IEnumerator WaitForCompletion()
        {
            while (!isComplete && !m_killed)
            {
                yield return null;
            }
        }

        /// <summary>Advances the tween by the frame's time; true when it is done (completed, or its target destroyed).</summary>
        internal bool Advance(float delta)
        {
            var unityTarget = m_target as UnityEngine.Object;
            if (!(unityTarget is null) && unityTarget == null)
            {
                return true;
            }
            if (_delayLeft > 0f)
            {
                _delayLeft -= delta;
                if (_delayLeft > 0f)
                {
                    return false;
                }
                delta = -_delayLeft;
            }
            if (!_started)
            {
                _started = true;
                foreach (var property in _properties)
                {
                    property.From = Get(property);
                }
            }
            _elapsed += delta;
            int loops = m_parms.m_loops == 0 ? 1 : m_parms.m_loops;
            bool finished = _duration <= 0f;
            while (!finished && _elapsed >= _duration)
            {
                if (loops > 0 && _completedLoops >= loops - 1)
                {
                    finished = true;
                    break;
                }
                _elapsed -= _duration;
                _completedLoops++;
            }
            float time = finished ? _duration : _elapsed;
            if (m_parms.m_loopType == LoopType.Yoyo && _completedLoops % 2 == 1)
            {
                time = _duration - time;
            }
            float ratio = Ease.Ratio(m_parms.m_ease, time, _duration);
            foreach (var property in _properties)
            {
                Set(property, Interpolate(property.From, property.To, ratio));
            }
            if (m_parms.m_onUpdate != null)
            {
                // In this stub the callback gets an empty TweenEvent, unlike HOTween, whose event
                // carries the tween and the parameters it was given.
                Call(() => m_parms.m_onUpdate(new TweenEvent()));
            }
            if (finished)
            {
                isComplete = true;
                if (m_parms.m_onComplete != null)
                {
                    Call(m_parms.m_onComplete);
                }
            }
            return finished;
        }

        private static void Call(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private object Get(Property property)
        {
            var info = property.Member as PropertyInfo;
            return info != null ? info.GetValue(m_target) : ((FieldInfo)property.Member).GetValue(m_target);
        }

        private void Set(Property property, object value)
        {
            var info = property.Member as PropertyInfo;
            if (info != null)
            {
                info.SetValue(m_target, value);
            }
            else
            {
                ((FieldInfo)property.Member).SetValue(m_target, value);
            }
        }

        private static object Interpolate(object from, object to, float t)
        {
            if (from is float)
            {
                return (float)from + ((float)to - (float)from) * t;
            }
            if (from is Vector3)
            {
                return (Vector3)from + ((Vector3)to - (Vector3)from) * t;
            }
            if (from is Vector2)
            {
                return (Vector2)from + ((Vector2)to - (Vector2)from) * t;
            }
            if (from is Color)
            {
                Color a = (Color)from, b = (Color)to;
                return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
            }
            // In this stub only float, Vector3, Vector2 and Color values are eased. Any other type
            // keeps its start value and jumps to the end value once the ratio reaches 1. HOTween,
            // unlike this stub, also eases further types such as int, Quaternion and Rect through
            // its plugins.
            return t >= 1f ? to : from;
        }
    }
}

namespace Holoville.HOTween.Core
{
    /// <summary>Handed to a tween's OnUpdate callback.</summary>
    public class TweenEvent
    {
    }
}
