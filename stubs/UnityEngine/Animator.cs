// Stands in for UnityEngine.Animator and AnimatorStateInfo. Nothing is drawn; the Animator plays a small
// state machine over game time, one layer ("Base Layer"). Its states and transitions are inspector values
// here (a prefab lists them, in place of the animator controller asset): each state has a length in
// seconds, loops or not, and events that are sent to the object's scripts (SendMessage) when play passes
// their normalized time; a transition moves from a state (or from any state) to another when its
// parameter meets its condition, and, if it has exit time, once the state has played through.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        [Serializable]
        public class State
        {
            public string name = "";
            public float length = 1f;
            public bool loop;
            public Event[] events = new Event[0];
        }

        [Serializable]
        public class Event
        {
            /// <summary>When in the state's play it fires, 0..1.</summary>
            public float normalizedTime;
            public string functionName = "";
            /// <summary>Passed to the method when set, else the method is called without a value.</summary>
            public string stringParameter;
        }

        [Serializable]
        public class Transition
        {
            /// <summary>The state it leaves; empty for any state.</summary>
            public string from = "";
            public string to = "";
            /// <summary>The parameter tested; empty for none (then only exit time counts).</summary>
            public string parameter = "";
            public AnimatorConditionMode mode = AnimatorConditionMode.If;
            public float threshold;
            public bool hasExitTime;
        }

        public State[] states = new State[0];
        public Transition[] transitions = new Transition[0];

        private readonly Dictionary<int, float> m_parameters = new Dictionary<int, float>();
        private readonly HashSet<int> m_triggers = new HashSet<int>();
        private int m_state = -1;
        private float m_time;

        /// <summary>A stable number for a name (a 32-bit FNV-1a hash), used for parameter and state names.</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_parameters[id] = value ? 1f : 0f; }
        public void SetFloat(string name, float value) { m_parameters[StringToHash(name)] = value; }

        /// <summary>Sets the trigger until a transition that tests it is taken.</summary>
        public void SetTrigger(string name) { m_parameters[StringToHash(name)] = 1f; m_triggers.Add(StringToHash(name)); }

        private float Parameter(int id)
        {
            float value;
            return m_parameters.TryGetValue(id, out value) ? value : 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            EnterDefaultState();
            if (m_state < 0)
            {
                return new AnimatorStateInfo();
            }
            var state = states[m_state];
            return new AnimatorStateInfo(state.name, state.length > 0f ? m_time / state.length : 1f);
        }

        private int FindState(string stateName)
        {
            for (int i = 0; i < states.Length; i++)
            {
                if (states[i].name == stateName || "Base Layer." + states[i].name == stateName)
                {
                    return i;
                }
            }
            return -1;
        }

        private void EnterDefaultState()
        {
            if (m_state < 0 && states.Length > 0)
            {
                m_state = 0;
                m_time = 0f;
            }
        }

        /// <summary>Called by the frame loop after Update: plays every enabled Animator of an active object on by the frame's time.</summary>
        internal static void UpdateAll(float deltaTime)
        {
            foreach (Animator animator in EngineLoop.FindAll(typeof(Animator)))
            {
                if (animator.enabled)
                {
                    animator.Advance(deltaTime);
                }
            }
        }

        private void Advance(float deltaTime)
        {
            EnterDefaultState();
            if (m_state < 0)
            {
                return;
            }
            var state = states[m_state];
            float before = state.length > 0f ? m_time / state.length : 1f;
            m_time += deltaTime;
            float after = state.length > 0f ? m_time / state.length : 1f;
            foreach (var animationEvent in state.events)
            {
                if (Passed(animationEvent.normalizedTime, before, after, state.loop) && !m_destroyed && gameObject.activeInHierarchy)
                {
                    gameObject.SendMessage(animationEvent.functionName, string.IsNullOrEmpty(animationEvent.stringParameter) ? null : animationEvent.stringParameter);
                }
            }
            foreach (var transition in transitions)
            {
                int to = FindState(transition.to);
                bool fromHere = string.IsNullOrEmpty(transition.from) ? to != m_state : FindState(transition.from) == m_state;
                if (fromHere && to >= 0 && (!transition.hasExitTime || after >= 1f) && Holds(transition))
                {
                    if (!string.IsNullOrEmpty(transition.parameter) && m_triggers.Remove(StringToHash(transition.parameter)))
                    {
                        m_parameters[StringToHash(transition.parameter)] = 0f;
                    }
                    m_state = to;
                    m_time = 0f;
                    break;
                }
            }
        }

        /// <summary>Whether play from before to after (normalized) passed the time, in any loop of a looping state.</summary>
        private static bool Passed(float time, float before, float after, bool loop)
        {
            if (!loop)
            {
                return before < time && time <= after || before == 0f && time == 0f && after > 0f;
            }
            float first = Mathf.Ceil(before - time) + time;
            return first <= after && (first > before || before == 0f && first == 0f);
        }

        private bool Holds(Transition transition)
        {
            if (string.IsNullOrEmpty(transition.parameter))
            {
                return true;
            }
            float value = Parameter(StringToHash(transition.parameter));
            switch (transition.mode)
            {
                case AnimatorConditionMode.If: return value != 0f;
                case AnimatorConditionMode.IfNot: return value == 0f;
                case AnimatorConditionMode.Greater: return value > transition.threshold;
                case AnimatorConditionMode.Less: return value < transition.threshold;
                case AnimatorConditionMode.Equals: return value == transition.threshold;
                default: return value != transition.threshold;
            }
        }
    }

    /// <summary>How a transition tests its parameter: If/IfNot for bools and triggers, the rest against the threshold.</summary>
    public enum AnimatorConditionMode
    {
        If,
        IfNot,
        Greater,
        Less,
        Equals,
        NotEqual,
    }

    /// <summary>The state an Animator plays: the hash of its "Base Layer.&lt;state&gt;" name, and normalizedTime (1 per play-through, going on past 1).</summary>
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            nameHash = Animator.StringToHash("Base Layer." + name);
            this.normalizedTime = normalizedTime;
        }

        public int nameHash { get; }

        public float normalizedTime { get; }
    }
}
