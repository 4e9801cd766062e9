// Stands in for UnityEngine.ParticleSystem: nothing is drawn here. A system holds its settings and
// counts as alive while it plays: a looping one until stopped, another for its duration plus the
// lifetime of its last particles.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private bool m_playing;
        private float m_startTime;

        public float duration = 5f;
        public float startLifetime = 5f;
        public bool loop = true;
        public bool playOnAwake = true;
        public bool enableEmission = true;

        public void Play()
        {
            m_playing = true;
            m_startTime = Time.time;
        }

        /// <summary>Whether particles are still shown; withChildren counts the systems of child objects too.</summary>
        public bool IsAlive(bool withChildren = true)
        {
            if (withChildren)
            {
                foreach (var system in GetComponentsInChildren<ParticleSystem>())
                {
                    if (system.IsAlive(false))
                    {
                        return true;
                    }
                }
                return false;
            }
            return m_playing && (loop || Time.time - m_startTime < duration + startLifetime);
        }
    }
}
