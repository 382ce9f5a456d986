// Stand-in for the Unity engine: AudioClip, AudioSource (playback as timed state) and the `audio` shortcuts.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // The stream argument is ignored in this stub, which only records the name and sizes.
            // In Unity, stream chooses whether the clip's data is fed to it while it plays.
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float time;
        private bool playing;
        private bool oneShot;
        private float clock;

        public bool isPlaying { get { return playing; } }

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            if (playing || time >= clip.length)
            {
                time = 0f;
            }
            playing = true;
            clock = Time.time;
        }

        public void Stop()
        {
            playing = false;
            time = 0f;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.oneShot = true;
            source.Play();
        }

        internal override void EngineEnable(bool on)
        {
            if (!on)
            {
                Stop();
            }
            else if (playOnAwake && !playing)
            {
                Play();
            }
        }

        internal override void EngineUpdate()
        {
            if (!playing)
            {
                return;
            }
            float len = clip == null ? 0f : clip.length;
            time += (Time.time - clock) * pitch;
            clock = Time.time;
            if (time >= 0f && time < len)
            {
                return;
            }
            if (loop && len > 0f)
            {
                time = (time % len + len) % len;
                return;
            }
            Stop();
            if (oneShot)
            {
                Destroy(gameObject);
            }
        }
    }

    public partial class Component
    {
        internal virtual void EngineEnable(bool on) { }

        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
    }

    public sealed partial class GameObject
    {
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
    }
}
