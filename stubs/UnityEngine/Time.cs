// Stands in for UnityEngine.Time. Time is simulated: EngineLoop.Frame advances it by the delta it is given.
namespace UnityEngine
{
    public static class Time
    {
        private static float s_levelLoadTime;

        /// <summary>Scaled seconds since the start, at the beginning of this frame.</summary>
        public static float time { get; private set; }

        /// <summary>Scaled seconds this frame took (fixedDeltaTime inside FixedUpdate).</summary>
        public static float deltaTime { get; internal set; }

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        /// <summary>Unscaled seconds since the start; simulated like the rest.</summary>
        public static float realtimeSinceStartup { get; private set; }

        public static int frameCount { get; private set; }

        public static float timeSinceLevelLoad
        {
            get { return time - s_levelLoadTime; }
        }

        internal static void BeginFrame(float delta)
        {
            deltaTime = delta * timeScale;
            time += deltaTime;
            realtimeSinceStartup += delta;
            frameCount++;
        }

        internal static void LevelLoaded()
        {
            s_levelLoadTime = time;
        }

        internal static void Reset()
        {
            time = deltaTime = realtimeSinceStartup = s_levelLoadTime = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
