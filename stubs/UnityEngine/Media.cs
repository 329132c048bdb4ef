// Stand-in for the Unity engine: textures, sprites, Camera, SpriteRenderer, AudioSource and the VideoPlayer; art is a blank placeholder and nothing is drawn or heard
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
    }

    // An image of a size; its pixels are blank.
    public class Texture : Object
    {
        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }

        public int height { get; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height)
        {
        }

        // Copies from RenderTexture.active (or the screen): nothing is drawn, so the pixels stay blank.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        // No graphics card to upload to.
        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : base(width, height)
        {
        }

        // What ReadPixels copies from; null is the screen.
        public static RenderTexture active { get; set; }
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }

        // Nothing is drawn: the target keeps its blank pixels.
        public void Render()
        {
        }
    }

    public sealed class SpriteRenderer : Component
    {
        [field: SerializeField]
        public Color color { get; set; } = Color.white;
    }

    // No sound.
    public sealed class AudioSource : Behaviour
    {
        public bool mute { get; set; }

        public bool playOnAwake { get; set; } = true;

        public void Play()
        {
        }
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        Url,
    }

    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
    }

    // Any source is a blank clip: prepared on the next frame, then one clip frame per engine frame; a
    // file:// url whose file is missing never becomes prepared.
    public sealed class VideoPlayer : Behaviour
    {
        private const int CLIP_FRAMES = 60;

        private int m_prepareFrame = -1;

        public bool playOnAwake { get; set; } = true;

        public VideoAudioOutputMode audioOutputMode { get; set; }

        public VideoSource source { get; set; }

        public string url { get; set; }

        public bool isPrepared { get; private set; }

        public bool isPlaying { get; private set; }

        // The blank frame texture, there once prepared.
        public Texture texture { get; private set; }

        public ulong frameCount
        {
            get { return isPrepared ? (ulong)CLIP_FRAMES : 0; }
        }

        // -1 before playing, then 0 to frameCount - 1.
        public long frame { get; private set; } = -1;

        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
        }

        public void Prepare()
        {
            bool missingFile = url != null && url.StartsWith("file://") && !System.IO.File.Exists(new System.Uri(url).LocalPath);
            if (!isPrepared && m_prepareFrame < 0 && !missingFile)
            {
                m_prepareFrame = Engine.FrameCount;
            }
        }

        // From the first frame; the game calls it once prepared.
        public void Play()
        {
            if (isPrepared)
            {
                isPlaying = true;
                frame = 0;
            }
        }

        // Releases the clip: it must be prepared again.
        public void Stop()
        {
            isPlaying = isPrepared = false;
            m_prepareFrame = -1;
            frame = -1;
            texture = null;
        }

        private void OnDisable()
        {
            Stop();
        }

        private void Update()
        {
            if (!isPrepared && m_prepareFrame >= 0 && Engine.FrameCount > m_prepareFrame)
            {
                isPrepared = true;
                texture = new RenderTexture(640, 360, 0);
            }
            else if (isPlaying)
            {
                isPlaying = frame + 1 < CLIP_FRAMES;
                frame += isPlaying ? 1 : 0;
            }
        }
    }
}
