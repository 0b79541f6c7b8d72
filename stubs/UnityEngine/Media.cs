// Stands in for Unity's textures, images, sprites and audio: Texture, Texture2D, ImageConversion, Sprite,
// AudioClip and AudioSource. Pixels and samples are kept in memory; a playing sound is printed.
using System;
using System.Globalization;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public enum AudioType { UNKNOWN, OGGVORBIS, WAV, MPEG }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            Load(width, height, new Color[width * height]);
        }

        public bool isReadable { get; private set; } = true;

        // Stand-in only: gives the texture a new size and pixels (ImageConversion).
        internal void Load(int width, int height, Color[] pixels)
        {
            this.width = width;
            this.height = height;
            _pixels = pixels;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                _pixels[y * width + x] = color;
            }
        }

        /// <summary>
        /// Coordinates outside the texture give a fully transparent black, unlike Unity, which
        /// clamps or repeats them according to wrapMode, so filterMode and wrapMode have no effect
        /// here.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            return x >= 0 && y >= 0 && x < width && y < height ? _pixels[y * width + x] : Color.clear;
        }

        // Row by row from the bottom row, as Unity.
        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, _pixels, _pixels.Length);
        }

        /// <summary>
        /// Nothing is uploaded, and a texture marked no longer readable still answers GetPixel and
        /// SetPixels here, unlike Unity, which throws for a texture that is not readable.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable)
            {
                isReadable = false;
            }
        }
    }

    public static class ImageConversion
    {
        // Decodes PNG or JPG bytes into the texture; false leaves it unchanged.
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            int w = image.Width;
            int h = image.Height;
            Color[] pixels = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int i = ((h - 1 - y) * w + x) * 4;
                    byte[] d = image.Data;
                    pixels[y * w + x] = new Color(d[i] / 255f, d[i + 1] / 255f, d[i + 2] / 255f, d[i + 3] / 255f);
                }
            }
            tex.Load(w, h, pixels);
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class AudioClip : Object
    {
        private float[] _data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => samples / (float)frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                _data = new float[lengthSamples * channels]
            };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(data, 0, _data, start, Math.Min(data.Length, _data.Length - start));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private bool _playing;
        private float _startTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;

        public bool isPlaying => _playing && clip != null && (loop || Time.time < _startTime + clip.length / pitch);

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            _playing = true;
            _startTime = Time.time;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[sound] {0} (volume {1:0.00}, pitch {2:0.00}{3})",
                clip.name, volume, pitch, loop ? ", looped" : ""));
        }

        public void Stop()
        {
            if (isPlaying)
            {
                Console.WriteLine("[sound] " + clip.name + " stops");
            }
            _playing = false;
        }
    }
}
