// Stands in for UnityEngine.AudioSource: keeps the clip, the settings and whether it plays; no sound, no time passes.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool isPlaying { get; private set; }
        public AudioClip lastOneShot { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            lastOneShot = clip;
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
