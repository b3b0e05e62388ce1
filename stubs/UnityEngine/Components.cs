// Stand-in for the Unity engine's built-in components: physics on a floor at y = 0, cameras, animators, images,
// audio, the microphone (a 440 Hz tone) and video. No renderer and no sound device: they keep their state.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        /// <summary>The project's layers (its settings).</summary>
        public static readonly Dictionary<string, int> layers = new() { ["Default"] = 0 };
        public static int NameToLayer(string layerName) => layers.GetValueOrDefault(layerName, -1);
    }

    /// <summary>
    /// CheckSphere ignores layerMask and tests only against the floor plane, unlike Unity, which
    /// tests colliders on the masked layers.
    /// </summary>
    public static class Physics
    {
        /// <summary>The floor is the plane y = 0.</summary>
        public static bool CheckSphere(Vector3 position, float radius, int layerMask) => position.y - radius <= 0;
    }

    public class CharacterController : Component
    {
        /// <summary>
        /// Move only clamps y at zero and collides with nothing else, whereas Unity's
        /// CharacterController slides against scene colliders.
        /// </summary>
        public void Move(Vector3 motion)
        {
            var p = transform.position + motion;
            p.y = Math.Max(0, p.y);
            transform.position = p;
        }
    }

    public class Camera : Component
    {
        public int cullingMask = -1;
        /// <summary>The camera rendering now: none, there is no renderer.</summary>
        public static Camera current => null;
    }

    public class Canvas : Component
    {
        public Camera worldCamera;
    }

    public class Animator : Component
    {
        readonly Dictionary<string, int> integers = new();
        public void SetInteger(string name, int value) => integers[name] = value;
        public int GetInteger(string name) => integers.GetValueOrDefault(name);
        internal override string Describe() =>
            $"avatar position={transform.position} rotation={transform.eulerAngles}" + string.Concat(integers.Select(i => $" {i.Key}={i.Value}"));
    }

    public class Texture2D : Object
    {
        internal byte[] pixels;
        public int width { get; private set; }
        public int height { get; private set; }
        public Texture2D(int width, int height) => Set(width, height, new byte[width * height * 4]);

        internal void Set(int width, int height, byte[] rgba)
        {
            this.width = width;
            this.height = height;
            pixels = rgba;
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            try
            {
                var image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                tex.Set(image.Width, image.Height, image.Data);
                return true;
            }
            catch (Exception) { return false; }
        }

        public static byte[] EncodeToJPG(this Texture2D tex)
        {
            var stream = new MemoryStream();
            new ImageWriter().WriteJpg(tex.pixels, tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, 75);
            return stream.ToArray();
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// Create keeps only the texture and ignores rect, pivot and pixelsPerUnit, which Unity
        /// stores on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new() { texture = texture };
        public override string ToString() => name != "" ? name : $"{texture.width}x{texture.height}";
    }

    public class AudioClip : Object
    {
        internal float[] data;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, data = new float[lengthSamples * channels] };

        public bool GetData(float[] samples, int offsetSamples)
        {
            for (var i = 0; i < samples.Length; i++) samples[i] = data[(offsetSamples + i) % data.Length];
            return true;
        }

        public bool SetData(float[] samples, int offsetSamples)
        {
            for (var i = 0; i < samples.Length; i++) data[(offsetSamples + i) % data.Length] = samples[i];
            return true;
        }
    }

    public class AudioSource : Component
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public bool mute { get; set; }
        public void Play() => isPlaying = true;
        internal override string Describe() =>
            $"AudioSource playing={isPlaying} mute={mute}" + (clip == null ? "" : $" loudest={clip.data.Max(MathF.Abs):F2}");
    }

    /// <summary>One stand-in device that records a 440 Hz tone; its position advances with real time.</summary>
    public static class Microphone
    {
        static AudioClip clip;
        static int frequency;
        static Stopwatch recording;
        public static string[] devices => new[] { "Stand-in microphone" };

        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) => minFreq = maxFreq = 44100;

        /// <summary>
        /// loop is ignored and GetPosition keeps wrapping forever, whereas Unity stops a
        /// non-looping recording once the clip is full.
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            Microphone.frequency = frequency;
            clip = AudioClip.Create(deviceName ?? devices[0], lengthSec * frequency, 1, frequency, false);
            for (var i = 0; i < clip.data.Length; i++) clip.data[i] = 0.5f * MathF.Sin(2 * MathF.PI * 440 * i / frequency);
            recording = Stopwatch.StartNew();
            return clip;
        }

        public static int GetPosition(string deviceName) => recording == null ? 0 : (int)(recording.Elapsed.TotalSeconds * frequency) % clip.data.Length;
        public static void End(string deviceName) => recording = null;
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;
        internal override string Describe() => $"VideoPlayer playing={isPlaying}";
    }
}
