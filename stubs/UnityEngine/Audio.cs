// Stand-in for the Unity engine: audio clips, sources and the listener; they hold their values and play nothing.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Seconds.</summary>
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] bool m_Loop;
        [SerializeField] float m_Pitch = 1f, m_Volume = 1f;
        [SerializeField] int m_Priority = 128;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public int priority { get { return m_Priority; } set { m_Priority = Mathf.Clamp(value, 0, 256); } }

        /// <summary>No sound is made.</summary>
        public void Play() { }
        public void Stop() { }
    }

    public class AudioListener : Behaviour { }
}
