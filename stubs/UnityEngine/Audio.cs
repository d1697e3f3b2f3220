// Заглушка движка Unity (stand-in): звук — клипы хранят сэмплы, источник играет по длине клипа и высоте тона
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new() { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool SetData(float[] d, int offsetSamples)
        {
            Array.Copy(d, 0, data, offsetSamples * channels, Math.Min(d.Length, data.Length - offsetSamples * channels));
            return true;
        }
        public bool GetData(float[] d, int offsetSamples)
        {
            Array.Copy(data, offsetSamples * channels, d, 0, Math.Min(d.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        float startedAt;
        bool playing;
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, playOnAwake = true;
        // что сыграно поверх (для проверок)
        public int oneShots;
        public AudioClip lastOneShot;

        public void Play() { startedAt = Time.unscaledTime; playing = true; }
        public void Stop() { playing = false; }
        public bool isPlaying => playing && clip != null && isActiveAndEnabled
            && (loop || (Time.unscaledTime - startedAt) * Mathf.Abs(pitch) < clip.length);
        /// <summary>
        /// Only counts the call and keeps the clip; Unity's PlayOneShot plays the clip at volume
        /// scaled by volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { oneShots++; lastOneShot = c; }
    }

    public sealed class AudioLowPassFilter : Behaviour { public float cutoffFrequency = 5000f; }

    public sealed class AudioListener : Behaviour { public static float volume = 1f; }
}
