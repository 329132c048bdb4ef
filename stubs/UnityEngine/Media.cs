// Stand-in for the Unity engine: textures, sprites, Camera, SpriteRenderer, AudioSource and the VideoPlayer; art is a blank placeholder and nothing is drawn or heard
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
    }

    /// <summary>
    /// An image of a size; its pixels are blank.
    /// </summary>
    public class Texture : Object
    {
        internal int m_width;
        internal int m_height;

        internal Texture()
        {
        }

        public int width
        {
            get { return m_width; }
        }

        public int height
        {
            get { return m_height; }
        }
    }

    public sealed class Texture2D : Texture
    {
        private readonly TextureFormat m_format;
        private readonly Color[] m_pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = width;
            m_height = height;
            m_format = textureFormat;
            m_pixels = new Color[width * height];
        }

        /// <summary>
        /// Copies a rectangle of the active render texture (or the screen) to (destX, destY); what
        /// it reads is blank (black, opaque without an alpha channel).
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int sourceWidth = RenderTexture.active != null ? RenderTexture.active.width : Screen.width;
            int sourceHeight = RenderTexture.active != null ? RenderTexture.active.height : Screen.height;
            int w = (int)source.width;
            int h = (int)source.height;
            if (source.x < 0 || source.y < 0 || source.x + w > sourceWidth || source.y + h > sourceHeight
                || destX < 0 || destY < 0 || destX + w > m_width || destY + h > m_height)
            {
                Debug.LogError("Trying to read pixel out of bounds");
                return;
            }
            Color blank = m_format == TextureFormat.RGB24 ? Color.black : Color.clear;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    m_pixels[(destY + y) * m_width + destX + x] = blank;
                }
            }
        }

        /// <summary>
        /// Unity uploads the pixels to the graphics card here; the stand-in has none.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        private static RenderTexture s_active;

        public RenderTexture(int width, int height, int depth)
        {
            m_width = width;
            m_height = height;
        }

        /// <summary>
        /// The render target ReadPixels copies from; null is the screen.
        /// </summary>
        public static RenderTexture active
        {
            get { return s_active; }
            set { s_active = value; }
        }
    }

    public sealed class Sprite : Object
    {
        internal Sprite()
        {
        }
    }

    public sealed class Camera : Behaviour
    {
        [SerializeField]
        private RenderTexture m_targetTexture;

        public RenderTexture targetTexture
        {
            get { return m_targetTexture; }
            set { m_targetTexture = value; }
        }

        /// <summary>
        /// Nothing is drawn: the target keeps its blank pixels.
        /// </summary>
        public void Render()
        {
        }
    }

    public sealed class SpriteRenderer : Component
    {
        [SerializeField]
        private Color m_color = Color.white;

        public Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }
    }

    /// <summary>
    /// A sound player without sound: Play makes it playing until it is disabled.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        [SerializeField]
        private bool m_mute;
        [SerializeField]
        private bool m_playOnAwake = true;
        private bool m_playing;

        public bool mute
        {
            get { return m_mute; }
            set { m_mute = value; }
        }

        public bool playOnAwake
        {
            get { return m_playOnAwake; }
            set { m_playOnAwake = value; }
        }

        public bool isPlaying
        {
            get { return m_playing; }
        }

        public void Play()
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            m_playing = true;
        }

        private void OnEnable()
        {
            if (m_playOnAwake)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            m_playing = false;
        }
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip,
        Url,
    }

    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
        Direct,
        APIOnly,
    }

    /// <summary>
    /// Plays any source as a blank clip of CLIP_FRAMES frames: Prepare is done on the next frame,
    /// and a playing video moves one frame per engine frame, then stops.
    /// </summary>
    public sealed class VideoPlayer : Behaviour
    {
        private const int CLIP_FRAMES = 60;
        private const int CLIP_WIDTH = 640;
        private const int CLIP_HEIGHT = 360;

        [SerializeField]
        private bool m_playOnAwake = true;
        [SerializeField]
        private VideoAudioOutputMode m_audioOutputMode = VideoAudioOutputMode.Direct;
        [SerializeField]
        private VideoSource m_source = VideoSource.VideoClip;
        [SerializeField]
        private string m_url = string.Empty;

        private readonly Dictionary<ushort, bool> m_audioTracks = new Dictionary<ushort, bool>();
        private readonly Dictionary<ushort, AudioSource> m_audioTargets = new Dictionary<ushort, AudioSource>();
        private bool m_preparing;
        private int m_prepareFrame;
        private bool m_prepared;
        private bool m_playWhenPrepared;
        private bool m_playing;
        private long m_frame = -1;
        private Texture m_texture;

        public bool playOnAwake
        {
            get { return m_playOnAwake; }
            set { m_playOnAwake = value; }
        }

        public VideoAudioOutputMode audioOutputMode
        {
            get { return m_audioOutputMode; }
            set { m_audioOutputMode = value; }
        }

        public VideoSource source
        {
            get { return m_source; }
            set { m_source = value; }
        }

        public string url
        {
            get { return m_url; }
            set { m_url = value ?? string.Empty; }
        }

        public bool isPrepared
        {
            get { return m_prepared; }
        }

        public bool isPlaying
        {
            get { return m_playing; }
        }

        /// <summary>
        /// The blank frame texture, there once prepared.
        /// </summary>
        public Texture texture
        {
            get { return m_texture; }
        }

        public ulong frameCount
        {
            get { return m_prepared ? (ulong)CLIP_FRAMES : 0; }
        }

        /// <summary>
        /// The frame shown: -1 before playing, then 0 to frameCount - 1; setting it seeks.
        /// </summary>
        public long frame
        {
            get { return m_frame; }
            set
            {
                if (m_prepared)
                {
                    m_frame = value < 0 ? 0 : value >= CLIP_FRAMES ? CLIP_FRAMES - 1 : value;
                }
            }
        }

        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
            m_audioTracks[trackIndex] = enabled;
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            m_audioTargets[trackIndex] = source;
        }

        public void Prepare()
        {
            if (m_prepared || m_preparing)
            {
                return;
            }
            m_preparing = true;
            m_prepareFrame = Engine.FrameCount;
        }

        /// <summary>
        /// Starts at once when prepared, else prepares first and starts then.
        /// </summary>
        public void Play()
        {
            if (!m_prepared)
            {
                m_playWhenPrepared = true;
                Prepare();
                return;
            }
            if (!m_playing)
            {
                m_playing = true;
                if (m_frame < 0 || m_frame >= CLIP_FRAMES - 1)
                {
                    m_frame = 0;
                }
            }
        }

        /// <summary>
        /// Stops and releases the clip: it must be prepared again.
        /// </summary>
        public void Stop()
        {
            m_playing = false;
            m_preparing = false;
            m_prepared = false;
            m_playWhenPrepared = false;
            m_frame = -1;
            m_texture = null;
        }

        private void OnEnable()
        {
            if (m_playOnAwake && m_source == VideoSource.Url && m_url.Length > 0)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        private void Update()
        {
            if (m_preparing)
            {
                if (Engine.FrameCount > m_prepareFrame)
                {
                    m_preparing = false;
                    m_prepared = true;
                    m_texture = new RenderTexture(CLIP_WIDTH, CLIP_HEIGHT, 0);
                    if (m_playWhenPrepared)
                    {
                        m_playWhenPrepared = false;
                        Play();
                    }
                }
                return;
            }
            if (m_playing)
            {
                if (m_frame + 1 >= CLIP_FRAMES)
                {
                    m_playing = false;
                }
                else
                {
                    m_frame++;
                }
            }
        }
    }
}
