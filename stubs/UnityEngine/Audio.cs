// Stands in for UnityEngine.AudioSource and AudioClip: nothing is heard here. A source holds its clip,
// volume and loop flag, and plays for the clip's length in game time, so isPlaying turns false when a
// clip ends as it would in Unity.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        /// <summary>Made by the stand-ins that load sounds (SoundManager), with the clip's length in seconds.</summary>
        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; private set; }
    }

    public sealed class AudioSource : Behaviour
    {
        private bool m_playing;
        private float m_startTime;

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;

        public void Play()
        {
            m_playing = true;
            m_startTime = Time.time;
        }

        public void Stop()
        {
            m_playing = false;
        }

        public bool isPlaying
        {
            get { return m_playing && !(clip is null) && (loop || Time.time - m_startTime < clip.length); }
        }
    }
}
