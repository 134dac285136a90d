// Part of the stand-in for the Unity engine: textures kept as pixels in memory, and videos as timers.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        /// <summary>
        /// The value set here is dropped and cannot be read back. In Unity, filterMode keeps the
        /// value and has a getter.
        /// </summary>
        public FilterMode filterMode { set { } }
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        // RGBA bytes, row by row from the bottom row up (Unity's pixel origin is bottom-left).
        private byte[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

        /// <summary>
        /// The format and mipmap arguments are ignored, and every texture keeps four bytes a pixel.
        /// Unity stores the texture in the format that was asked for.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        // PNG/JPG through StbImageSharp; its rows run top-down, so they are flipped.
        internal static Texture2D FromFile(string path)
        {
            ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(path), ColorComponents.RedGreenBlueAlpha);
            Texture2D texture = new Texture2D(image.Width, image.Height);
            int row = image.Width * 4;
            for (int y = 0; y < image.Height; y++)
                Buffer.BlockCopy(image.Data, (image.Height - 1 - y) * row, texture.pixels, y * row, row);
            return texture;
        }

        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, width - 1);
                y = Mathf.Clamp(y, 0, height - 1);
            }
            else
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            return (y * width + x) * 4;
        }

        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0) return Color.clear;
            int i = Index(x, y);
            return new Color32(pixels[i], pixels[i + 1], pixels[i + 2], pixels[i + 3]);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            Color32 c = color;
            int i = (y * width + x) * 4;
            pixels[i] = c.r; pixels[i + 1] = c.g; pixels[i + 2] = c.b; pixels[i + 3] = c.a;
        }

        public Color[] GetPixels() { return GetPixels(0, 0, width, height); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = GetPixel(x + i, y + j);
            return result;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("SetPixels: too few colors");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        // Nothing to upload.
        public void Apply() { }

        internal override Object CloneAsset()
        {
            Texture2D copy = (Texture2D)base.CloneAsset();
            copy.pixels = (byte[])pixels.Clone();
            return copy;
        }
    }

    // A video: it "plays" for its duration in game time (advanced by PlayerLoop.Step), then stops.
    public sealed class MovieTexture : Texture
    {
        private static readonly List<MovieTexture> playing = new List<MovieTexture>();
        private float position;

        private MovieTexture(float duration, int width, int height)
        {
            this.duration = duration;
            this.width = width;
            this.height = height;
        }

        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public float duration { get; private set; }

        public void Play()
        {
            if (isPlaying) return;
            if (position >= duration) position = 0f;
            isPlaying = true;
            playing.Add(this);
        }

        public void Pause()
        {
            isPlaying = false;
            playing.Remove(this);
        }

        public void Stop()
        {
            Pause();
            position = 0f;
        }

        internal static void AdvanceAll(float deltaTime)
        {
            foreach (MovieTexture movie in playing.ToArray())
            {
                if (movie.isDestroyed) { playing.Remove(movie); continue; }
                movie.position += deltaTime;
                if (movie.position < movie.duration) continue;
                if (movie.loop && movie.duration > 0f) movie.position %= movie.duration;
                else
                {
                    movie.position = movie.duration;
                    movie.Pause();
                }
            }
        }

        // Duration and size from the Ogg Theora stream; 1 s and 16x16 when they cannot be read.
        internal static MovieTexture FromFile(string path)
        {
            MovieTexture movie = new MovieTexture(1f, 16, 16);
            try { ReadTheora(File.ReadAllBytes(path), movie); }
            catch (Exception e) { Debug.LogWarning("MovieTexture: cannot read " + path + ": " + e.Message); }
            return movie;
        }

        private static void ReadTheora(byte[] data, MovieTexture movie)
        {
            int serial = -1, shift = 0, revision = 0;
            double frameRate = 0;
            long lastGranule = -1;
            for (int page = 0; page + 27 <= data.Length && data[page] == 'O' && data[page + 1] == 'g'; )
            {
                long granule = BitConverter.ToInt64(data, page + 6);
                int pageSerial = BitConverter.ToInt32(data, page + 14);
                int segments = data[page + 26];
                int body = page + 27 + segments;
                int bodyLength = 0;
                for (int i = 0; i < segments; i++) bodyLength += data[page + 27 + i];
                if (serial == -1 && bodyLength >= 42 && data[body] == 0x80 && data[body + 1] == 't' && data[body + 2] == 'h')
                {
                    serial = pageSerial;
                    revision = data[body + 9];
                    movie.width = (data[body + 14] << 16) | (data[body + 15] << 8) | data[body + 16];
                    movie.height = (data[body + 17] << 16) | (data[body + 18] << 8) | data[body + 19];
                    long numerator = BigEndian(data, body + 22), denominator = BigEndian(data, body + 26);
                    frameRate = denominator > 0 ? (double)numerator / denominator : 0;
                    shift = (((data[body + 40] << 8) | data[body + 41]) >> 5) & 0x1F;
                }
                else if (pageSerial == serial && granule >= 0) lastGranule = granule;
                page = body + bodyLength;
            }
            if (serial == -1 || lastGranule < 0 || frameRate <= 0) return;
            long frames = (lastGranule >> shift) + (lastGranule & ((1L << shift) - 1));
            if (revision == 0) frames += 1; // before Theora 3.2.1 the granule counted from 0
            movie.duration = (float)(frames / frameRate);
        }

        private static long BigEndian(byte[] data, int at)
        {
            return ((long)data[at] << 24) | ((long)data[at + 1] << 16) | ((long)data[at + 2] << 8) | data[at + 3];
        }
    }
}
