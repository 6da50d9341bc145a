// Stand-in for the Unity engine's audio: clips sized from their bytes, sources that only keep time, no sound.
using System;
using System.Text;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN, MPEG, OGGVORBIS, WAV }
    public enum AudioRolloffMode { Linear }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        AudioClip(string name, int samples, int channels, int frequency)
        { this.name = name; this.samples = samples; this.channels = channels; this.frequency = frequency; }

        static int Le16(byte[] d, int i) => d[i] | d[i + 1] << 8;
        static int Le32(byte[] d, int i) => d[i] | d[i + 1] << 8 | d[i + 2] << 16 | d[i + 3] << 24;
        static int Be32(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
        static bool Tag(byte[] d, int i, string t)
        {
            if (i < 0 || i + t.Length > d.Length) return false;
            for (int k = 0; k < t.Length; k++) if (d[i + k] != t[k]) return false;
            return true;
        }

        // RIFF/WAVE: "fmt " gives channels, rate and bits; "data" gives the sample bytes.
        internal static AudioClip FromWav(string name, byte[] data)
        {
            if (data == null || data.Length < 12 || !Tag(data, 0, "RIFF") || !Tag(data, 8, "WAVE")) return null;
            int ch = 0, rate = 0, bits = 0;
            for (int i = 12; i + 8 <= data.Length;)
            {
                int size = Le32(data, i + 4);
                if (size < 0) return null;
                if (Tag(data, i, "fmt ") && i + 24 <= data.Length) { ch = Le16(data, i + 10); rate = Le32(data, i + 12); bits = Le16(data, i + 22); }
                else if (Tag(data, i, "data"))
                {
                    if (ch <= 0 || rate <= 0 || bits <= 0) return null;
                    size = Math.Min(size, data.Length - i - 8);
                    return new AudioClip(name, size / (ch * ((bits + 7) / 8)), ch, rate);
                }
                i += 8 + size + (size & 1);
            }
            return null;
        }

        // Ogg Vorbis: the identification header gives channels and rate; the last page's granule position the samples.
        internal static AudioClip FromOgg(string name, byte[] d)
        {
            if (d == null || !Tag(d, 0, "OggS")) return null;
            int id = -1;
            for (int i = 0; i + 16 <= d.Length && i < 512; i++) if (d[i] == 1 && Tag(d, i + 1, "vorbis")) { id = i; break; }
            if (id < 0) return null;
            int ch = d[id + 11], rate = Le32(d, id + 12);
            for (int i = d.Length - 14; i >= 0; i--)
                if (Tag(d, i, "OggS"))
                {
                    long g = BitConverter.ToInt64(d, i + 6);
                    return rate > 0 && ch > 0 && g >= 0 ? new AudioClip(name, (int)Math.Min(g, int.MaxValue), ch, rate) : null;
                }
            return null;
        }

        static readonly int[] Kbps1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        static readonly int[] Kbps2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
        static readonly int[] Rates = { 44100, 48000, 32000 };

        // MPEG layer III: the first frame header gives rate and bitrate; a Xing/Info frame count wins when present.
        internal static AudioClip FromMpeg(string name, byte[] d)
        {
            if (d == null) return null;
            int s = 0;
            if (Tag(d, 0, "ID3") && d.Length > 10) s = 10 + ((d[6] & 127) << 21 | (d[7] & 127) << 14 | (d[8] & 127) << 7 | (d[9] & 127));
            for (int i = s; i + 4 <= d.Length; i++)
            {
                if (d[i] != 0xFF || (d[i + 1] & 0xE0) != 0xE0) continue;
                int ver = (d[i + 1] >> 3) & 3, layer = (d[i + 1] >> 1) & 3, bi = d[i + 2] >> 4, ri = (d[i + 2] >> 2) & 3;
                if (ver == 1 || layer != 1 || bi == 0 || bi == 15 || ri == 3) continue;
                int rate = Rates[ri] >> (ver == 3 ? 0 : ver == 2 ? 1 : 2), kbps = (ver == 3 ? Kbps1 : Kbps2)[bi];
                int ch = (d[i + 3] >> 6) == 3 ? 1 : 2, perFrame = ver == 3 ? 1152 : 576;
                for (int k = i + 4; k + 12 <= d.Length && k < i + 64; k++)
                    if ((Tag(d, k, "Xing") || Tag(d, k, "Info")) && (Be32(d, k + 4) & 1) != 0)
                        return new AudioClip(name, Be32(d, k + 8) * perFrame, ch, rate);
                double secs = (d.Length - i) * 8.0 / (kbps * 1000.0);
                return new AudioClip(name, (int)(secs * rate), ch, rate);
            }
            return null;
        }

        internal static AudioClip FromBytes(string name, byte[] data, AudioType type)
        {
            switch (type)
            {
                case AudioType.WAV: return FromWav(name, data);
                case AudioType.OGGVORBIS: return FromOgg(name, data);
                case AudioType.MPEG: return FromMpeg(name, data);
                default: return FromWav(name, data) ?? FromOgg(name, data) ?? FromMpeg(name, data);
            }
        }
    }

    public sealed class AudioSource : Behaviour
    {
        AudioClip _clip;
        float start, end; bool playing;
        public AudioClip clip { get => _clip; set { if (!ReferenceEquals(_clip, value)) playing = false; _clip = value; } }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        // Playing for the clip's length at this pitch (forever when looping), measured in unscaled time.
        public bool isPlaying => playing && _clip != null && (loop || Time.unscaledTime < end);
        /// <summary>
        /// Play here only records start and end times and makes no sound, unlike Unity, where it
        /// starts audio output.
        /// </summary>
        public void Play()
        {
            if (_clip == null) { playing = false; return; }
            start = Time.unscaledTime; playing = true;
            float p = Math.Abs(pitch);
            end = p > 0f ? start + _clip.length / p : float.PositiveInfinity;
        }
        public void Stop() { playing = false; }
    }

    public sealed class AudioListener : Behaviour
    {
        /// <summary>
        /// The flag is only stored here, while in Unity setting it pauses every source that does
        /// not ignore listener pause.
        /// </summary>
        public static bool pause { get; set; }
    }

    public sealed class AudioSettings
    {
        /// <summary>
        /// Fixed at 48000 here, whereas Unity reports the actual output mixing rate.
        /// </summary>
        public static int outputSampleRate => 48000;
    }
}
