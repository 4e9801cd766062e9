// Stands in for UnityEngine.Input: keys and axes fed by the Player's typed input (its `key` and `axis`
// commands call Press and SetAxis between frames). A press shows from the next frame: GetKeyDown on the
// first frame it is held, GetKey while it is held.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> s_pressed = new Dictionary<KeyCode, int>();
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly Dictionary<string, KeyValuePair<float, int>> s_axes = new Dictionary<string, KeyValuePair<float, int>>();
        private static readonly Dictionary<string, float> s_axisValues = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key)
        {
            return s_held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_down.Contains(key);
        }

        /// <summary>The axis's value this frame (-1..1), 0 when nothing moves it.</summary>
        public static float GetAxis(string axisName)
        {
            float value;
            return s_axisValues.TryGetValue(axisName, out value) ? value : 0f;
        }

        /// <summary>Holds the key down for the given number of frames, from the next frame on.</summary>
        public static void Press(KeyCode key, int frames = 1)
        {
            s_pressed[key] = frames;
        }

        /// <summary>Holds the axis at the value (clamped to -1..1) for the given number of frames, from the next frame on.</summary>
        public static void SetAxis(string axisName, float value, int frames = 1)
        {
            s_axes[axisName] = new KeyValuePair<float, int>(Mathf.Clamp(value, -1f, 1f), frames);
        }

        /// <summary>Called by the frame loop at the start of each frame: works out this frame's keys and axes.</summary>
        internal static void BeginFrame()
        {
            s_down.Clear();
            foreach (var key in new List<KeyCode>(s_pressed.Keys))
            {
                if (s_pressed[key] <= 0)
                {
                    s_pressed.Remove(key);
                    s_held.Remove(key);
                    continue;
                }
                if (s_held.Add(key))
                {
                    s_down.Add(key);
                }
                s_pressed[key]--;
            }
            s_axisValues.Clear();
            foreach (var name in new List<string>(s_axes.Keys))
            {
                var axis = s_axes[name];
                if (axis.Value <= 0)
                {
                    s_axes.Remove(name);
                    continue;
                }
                s_axisValues[name] = axis.Key;
                s_axes[name] = new KeyValuePair<float, int>(axis.Key, axis.Value - 1);
            }
        }

        internal static void Reset()
        {
            s_pressed.Clear();
            s_held.Clear();
            s_down.Clear();
            s_axes.Clear();
            s_axisValues.Clear();
        }
    }

    public enum KeyCode
    {
        None = 0,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }
}
