/*
 * Synthesizes the add-on's short sound effects as mono 44.1 kHz sample buffers and plays each one
 * from a temporary, fully 3D one-shot source. It also loads up to three optional Ogg Vorbis tracks
 * from the plugin folder and plays them through one persistent 2D source. Initialize must run
 * first: each effect clip stays null until then, and Play skips null clips. LoadMusicAsync fills
 * the music fields from coroutines, so PlayMusic stops the music when a track has not finished
 * loading or its file is absent. Volumes come from Repo64Plugin.Settings when it exists, otherwise
 * from fixed defaults.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Alranix.REPO.Repo64
{
    // Programmatic sound effects, synthesized at init, plus optional music loaded from the plugin folder.
    internal static class Repo64Audio
    {
        /// <summary>
        /// Every builder divides the sample index by this rate to get seconds, and MakeClip
        /// declares the same rate. Changing it resizes the buffers but keeps durations and pitches.
        /// </summary>
        private const int SampleRate = 44100;

        /// <summary>
        /// Looked up directly inside Repo64Plugin.PluginDirectory. Each file is optional.
        /// </summary>
        public const string HubMusicFile = "repo64_hub.ogg";
        public const string CutsceneMusicFile = "repo64_cutscene.ogg";
        public const string CourseMusicFile = "repo64_course.ogg";

        private static AudioClip _chime;
        private static AudioClip _unlock;
        private static AudioClip _whoosh;
        private static AudioClip _sting;
        private static AudioClip _quack;
        private static AudioClip _fanfare;
        private static AudioClip _click;
        private static AudioClip _thud;

        private static AudioClip _hubMusic;
        private static AudioClip _cutsceneMusic;
        private static AudioClip _courseMusic;
        private static AudioSource _musicSource;

        /// <summary>
        /// Makes Initialize run once. Later calls keep the first set of clips, including their
        /// random noise.
        /// </summary>
        private static bool _initialized;

        public static void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            _chime = BuildChime();
            _unlock = BuildUnlock();
            _whoosh = BuildWhoosh();
            _sting = BuildSting();
            _quack = BuildQuack();
            _fanfare = BuildFanfare();
            _click = BuildClick();
            _thud = BuildThud();
        }

        /// <summary>
        /// Returns with nothing loaded when host is null or the directory is null or empty. Each
        /// coroutine runs on host, so loading ends early if that host is destroyed or its
        /// GameObject deactivated.
        /// </summary>
        public static void LoadMusicAsync(MonoBehaviour host)
        {
            if (host == null || string.IsNullOrEmpty(Repo64Plugin.PluginDirectory))
            {
                return;
            }
            // The three loads run concurrently, and their completion order is not fixed. Each
            // callback overwrites only its own field.
            host.StartCoroutine(LoadOgg(Path.Combine(Repo64Plugin.PluginDirectory, HubMusicFile), clip => _hubMusic = clip));
            host.StartCoroutine(LoadOgg(Path.Combine(Repo64Plugin.PluginDirectory, CutsceneMusicFile), clip => _cutsceneMusic = clip));
            host.StartCoroutine(LoadOgg(Path.Combine(Repo64Plugin.PluginDirectory, CourseMusicFile), clip => _courseMusic = clip));
        }

        private static IEnumerator LoadOgg(string path, System.Action<AudioClip> onLoaded)
        {
            if (!File.Exists(path))
            {
                Repo64Plugin.DebugLog("Repo64 optional music not found: " + Path.GetFileName(path));
                yield break;
            }
            string url = "file:///" + path.Replace("\\", "/");
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.OGGVORBIS))
            {
                yield return request.SendWebRequest();
                // A successful request that still yields a null clip is dropped without a log. A
                // failed one logs a warning. In both cases the field keeps whatever it held
                // before.
                if (request.result == UnityWebRequest.Result.Success)
                {
                    AudioClip clip = DownloadHandlerAudioClip.GetContent(request);
                    if (clip != null)
                    {
                        clip.name = Path.GetFileNameWithoutExtension(path);
                        onLoaded?.Invoke(clip);
                        Repo64Plugin.DebugLog("Repo64 loaded music: " + Path.GetFileName(path));
                    }
                }
                else
                {
                    Repo64Plugin.Log.LogWarning("Repo64 failed to load music " + Path.GetFileName(path) + ": " + request.error);
                }
            }
        }

        /// <summary>
        /// Any track other than Hub or Cutscene selects the course music. A null clip stops the
        /// source instead of leaving an earlier track playing. Volume is MusicVolume alone (0.6
        /// without settings), clamped to 0..1. Calling Play on the source restarts it from the
        /// beginning, even with the same clip.
        /// </summary>
        public static void PlayMusic(Repo64MusicTrack track, bool loop)
        {
            AudioClip clip = track == Repo64MusicTrack.Hub ? _hubMusic
                : track == Repo64MusicTrack.Cutscene ? _cutsceneMusic
                : _courseMusic;
            EnsureMusicSource();
            if (_musicSource == null)
            {
                return;
            }
            if (clip == null)
            {
                _musicSource.Stop();
                return;
            }
            float volume = Repo64Plugin.Settings != null ? Repo64Plugin.Settings.MusicVolume.Value : 0.6f;
            _musicSource.clip = clip;
            _musicSource.loop = loop;
            _musicSource.volume = Mathf.Clamp01(volume);
            _musicSource.Play();
        }

        public static void StopMusic()
        {
            if (_musicSource != null)
            {
                _musicSource.Stop();
            }
        }

        /// <summary>
        /// Lazily creates one source on a GameObject that survives scene loads; HideAndDontSave
        /// keeps that object out of the hierarchy and out of saving. If the object is destroyed,
        /// Unity's null comparison makes the next call build a new one.
        /// </summary>
        private static void EnsureMusicSource()
        {
            if (_musicSource != null)
            {
                return;
            }
            GameObject host = new GameObject("Repo64 Music");
            Object.DontDestroyOnLoad(host);
            host.hideFlags = HideFlags.HideAndDontSave;
            _musicSource = host.AddComponent<AudioSource>();
            // spatialBlend 0 makes the music 2D, so the object's position has no effect. Priority
            // 0 is Unity's highest, so this source is the last voice dropped when voices run
            // short.
            _musicSource.spatialBlend = 0f;
            _musicSource.playOnAwake = false;
            _musicSource.priority = 0;
        }

        /// <summary>
        /// Each wrapper fixes a base volume and pitch range for its effect. For example, the quack
        /// plays at 0.8 × master with a pitch drawn from 0.9 to 1.15.
        /// </summary>
        public static void PlayChime(Vector3 position)
        {
            Play(_chime, position, 0.6f, 0.98f, 1.04f);
        }

        public static void PlayUnlock(Vector3 position)
        {
            Play(_unlock, position, 0.75f, 0.95f, 1.05f);
        }

        public static void PlayWhoosh(Vector3 position)
        {
            Play(_whoosh, position, 0.7f, 0.92f, 1.08f);
        }

        public static void PlaySting(Vector3 position)
        {
            Play(_sting, position, 0.7f, 0.9f, 1.05f);
        }

        public static void PlayQuack(Vector3 position)
        {
            Play(_quack, position, 0.8f, 0.9f, 1.15f);
        }

        public static void PlayFanfare(Vector3 position)
        {
            Play(_fanfare, position, 0.85f, 0.99f, 1.01f);
        }

        public static void PlayClick(Vector3 position)
        {
            Play(_click, position, 0.5f, 0.95f, 1.05f);
        }

        public static void PlayThud(Vector3 position)
        {
            Play(_thud, position, 0.6f, 0.9f, 1.1f);
        }

        /// <summary>
        /// Skips when the clip is null (Initialize not yet run) or master volume is 0 or less.
        /// Otherwise it creates a fresh GameObject at position for every call and schedules its
        /// destruction.
        /// </summary>
        private static void Play(AudioClip clip, Vector3 position, float volume, float pitchMin, float pitchMax)
        {
            if (clip == null)
            {
                return;
            }
            float master = Repo64Plugin.Settings != null ? Repo64Plugin.Settings.MasterVolume.Value : 0.85f;
            if (master <= 0f)
            {
                return;
            }
            GameObject host = new GameObject("Repo64 Audio");
            host.transform.position = position;
            AudioSource source = host.AddComponent<AudioSource>();
            source.clip = clip;
            // Example: quack at the default master of 0.85 gives 0.8 × 0.85 = 0.68. Products above
            // 1 are held at 1.
            source.volume = Mathf.Clamp01(volume * master);
            source.pitch = Random.Range(pitchMin, pitchMax);
            source.spatialBlend = 1f;
            // Linear rolloff keeps full volume within 2 units and fades to silence at 40.
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 2f;
            source.maxDistance = 40f;
            source.dopplerLevel = 0f;
            source.Play();
            // Higher pitch plays faster, so lifetime is length / pitch plus a 0.2 s margin.
            // Example: the 0.4 s quack at pitch 1.15 plays for about 0.35 s and is destroyed after
            // about 0.55 s. The 0.5 floor caps lifetime at twice the length plus the margin.
            Object.Destroy(host, clip.length / Mathf.Max(0.5f, source.pitch) + 0.2f);
        }

        /// <summary>
        /// Mono, non-streamed clip. Its sample count equals the array length, so duration is
        /// data.Length / SampleRate.
        /// </summary>
        private static AudioClip MakeClip(string name, float[] data)
        {
            AudioClip clip = AudioClip.Create(name, data.Length, 1, SampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }

        // Three ascending soft tones.
        private static AudioClip BuildChime()
        {
            // 0.9 s gives 39690 samples. The tones start 0.12 s apart, and each decays
            // exponentially with a 0.25 s time constant. At t = 0.2 s only the first two sound.
            // Scaling by 0.3 keeps three full tones at 0.9 or below, so the clamp rarely bites.
            int count = (int)(SampleRate * 0.9f);
            float[] data = new float[count];
            float[] tones = { 784f, 1046f, 1318f };
            for (int i = 0; i < count; i++)
            {
                float t = i / (float)SampleRate;
                float sample = 0f;
                for (int tone = 0; tone < tones.Length; tone++)
                {
                    float start = tone * 0.12f;
                    if (t < start)
                    {
                        continue;
                    }
                    float tt = t - start;
                    sample += Mathf.Sin(2f * Mathf.PI * tones[tone] * tt) * Mathf.Exp(-tt / 0.25f);
                }
                data[i] = Mathf.Clamp(sample * 0.3f, -1f, 1f);
            }
            return MakeClip("Repo64Chime", data);
        }

        // A short metallic clunk with a soft mechanical attack.
        private static AudioClip BuildUnlock()
        {
            // Three layers: a 220 Hz tone decaying with a 0.08 s time constant, a noise burst
            // decaying with 0.02 s, and a chirp.
            int count = (int)(SampleRate * 0.7f);
            float[] data = new float[count];
            for (int i = 0; i < count; i++)
            {
                float t = i / (float)SampleRate;
                float tone = Mathf.Sin(2f * Mathf.PI * 220f * t) * Mathf.Exp(-t / 0.08f);
                float click = (Random.value * 2f - 1f) * Mathf.Exp(-t / 0.02f) * 0.5f;
                // The chirp's phase is (300 + 500t)·t computed directly, so its instantaneous
                // frequency is 300 + 1000t Hz: 300 Hz at the start, 1000 Hz at 0.7 s.
                float body = Mathf.Sin(2f * Mathf.PI * (300f + 500f * t) * t) * Mathf.Exp(-t / 0.3f) * 0.3f;
                // The mix is clamped first and then scaled, so output never exceeds ±0.7.
                data[i] = Mathf.Clamp(tone * 0.5f + click + body, -1f, 1f) * 0.7f;
            }
            return MakeClip("Repo64Unlock", data);
        }

        // Low-frequency swept noise for a door or hatch.
        private static AudioClip BuildWhoosh()
        {
            int count = (int)(SampleRate * 0.8f);
            float[] data = new float[count];
            for (int i = 0; i < count; i++)
            {
                float t = i / (float)SampleRate;
                // progress runs from 0 to 1 over the 0.8 s clip. The envelope sin(progress·π) starts
                // and ends at zero and peaks at 0.4 s. Meanwhile the sweep's frequency term rises
                // from 200 to 1100.
                float progress = t / 0.8f;
                float noise = Random.value * 2f - 1f;
                float sweep = Mathf.Sin(2f * Mathf.PI * (200f + 900f * progress) * t);
                float env = Mathf.Sin(progress * Mathf.PI);
                data[i] = Mathf.Clamp((noise * 0.4f + sweep * 0.3f) * env, -1f, 1f) * 0.6f;
            }
            return MakeClip("Repo64Whoosh", data);
        }

        // A falling tone with a grinding detune.
        private static AudioClip BuildSting()
        {
            int count = (int)(SampleRate * 1.4f);
            float[] data = new float[count];
            // Phase is accumulated per sample because the frequency changes over time. Frequency
            // falls linearly from 90 Hz to 50 Hz over 1.4 s.
            float phase = 0f;
            for (int i = 0; i < count; i++)
            {
                float t = i / (float)SampleRate;
                float progress = t / 1.4f;
                float freq = 90f - 40f * progress;
                phase += 2f * Mathf.PI * freq / SampleRate;
                // phase × 1.5 adds a partial at 1.5 times the falling frequency. A fixed 61 Hz
                // sine is mixed in on the next line.
                float sample = Mathf.Sin(phase) + 0.4f * Mathf.Sin(phase * 1.5f);
                float grind = Mathf.Sin(2f * Mathf.PI * 61f * t) * 0.3f;
                float env = Mathf.Sin(progress * Mathf.PI);
                data[i] = Mathf.Clamp((sample * 0.4f + grind) * env, -1f, 1f) * 0.6f;
            }
            return MakeClip("Repo64Sting", data);
        }

        // A square/sine blend with a pitch wobble, scaled by a sine envelope.
        private static AudioClip BuildQuack()
        {
            int count = (int)(SampleRate * 0.4f);
            float[] data = new float[count];
            float phase = 0f;
            for (int i = 0; i < count; i++)
            {
                // Unlike the other builders, t here is progress from 0 to 1 over the 0.4 s clip,
                // not seconds. So the 320 ± 160 Hz wobble completes exactly one cycle per clip:
                // 480 Hz at a quarter of the way, 160 Hz at three quarters.
                float t = i / (float)SampleRate / 0.4f;
                float freq = 320f + 160f * Mathf.Sin(t * Mathf.PI * 2f);
                phase += 2f * Mathf.PI * freq / SampleRate;
                // The sign of the sine is a ±1 square wave. Averaging it with the sine keeps the
                // peak magnitude at 1.
                float blend = Mathf.Sign(Mathf.Sin(phase)) * 0.5f + Mathf.Sin(phase) * 0.5f;
                float env = Mathf.Sin(t * Mathf.PI);
                data[i] = Mathf.Clamp(blend * env, -1f, 1f) * 0.6f;
            }
            return MakeClip("Repo64Quack", data);
        }

        // A rising four-note arpeggio with an envelope per note.
        private static AudioClip BuildFanfare()
        {
            int count = (int)(SampleRate * 1.6f);
            float[] data = new float[count];
            float[] tones = { 523f, 659f, 784f, 1046f };
            // Note start times in seconds. The 1.6 s length leaves the last note, starting at 0.6
            // s, a full second to decay.
            float[] starts = { 0f, 0.18f, 0.36f, 0.6f };
            for (int i = 0; i < count; i++)
            {
                float t = i / (float)SampleRate;
                float sample = 0f;
                for (int tone = 0; tone < tones.Length; tone++)
                {
                    if (t < starts[tone])
                    {
                        continue;
                    }
                    float tt = t - starts[tone];
                    // Linear attack over the first 50 ms, then exponential decay from 1 with a 0.6
                    // s time constant. Example: tt = 0.025 gives 0.5. Each note also adds its
                    // second harmonic at 0.3 of its strength.
                    float env = tt < 0.05f ? tt / 0.05f : Mathf.Exp(-(tt - 0.05f) / 0.6f);
                    sample += (Mathf.Sin(2f * Mathf.PI * tones[tone] * tt)
                        + 0.3f * Mathf.Sin(2f * Mathf.PI * tones[tone] * 2f * tt)) * env;
                }
                // Four overlapping notes can sum above 1, and the 0.22 scale plus the clamp keep
                // the result within ±1.
                data[i] = Mathf.Clamp(sample * 0.22f, -1f, 1f);
            }
            return MakeClip("Repo64Fanfare", data);
        }

        private static AudioClip BuildClick()
        {
            // 0.12 s gives 5292 samples. The 880 Hz tone decays with a 0.02 s time constant, so
            // the clip spans six time constants.
            int count = (int)(SampleRate * 0.12f);
            float[] data = new float[count];
            for (int i = 0; i < count; i++)
            {
                float t = i / (float)SampleRate;
                float tone = Mathf.Sin(2f * Mathf.PI * 880f * t) * Mathf.Exp(-t / 0.02f);
                data[i] = Mathf.Clamp(tone, -1f, 1f) * 0.5f;
            }
            return MakeClip("Repo64Click", data);
        }

        private static AudioClip BuildThud()
        {
            // A 90 Hz tone decaying with a 0.06 s time constant, mixed with a noise burst decaying
            // with 0.02 s at 0.4 strength. The mix is clamped, then scaled to ±0.6.
            int count = (int)(SampleRate * 0.3f);
            float[] data = new float[count];
            for (int i = 0; i < count; i++)
            {
                float t = i / (float)SampleRate;
                float tone = Mathf.Sin(2f * Mathf.PI * 90f * t) * Mathf.Exp(-t / 0.06f);
                float noise = (Random.value * 2f - 1f) * Mathf.Exp(-t / 0.02f) * 0.4f;
                data[i] = Mathf.Clamp(tone * 0.7f + noise, -1f, 1f) * 0.6f;
            }
            return MakeClip("Repo64Thud", data);
        }
    }
}
