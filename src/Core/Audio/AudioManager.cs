using Core.Debugging;
using Core.Utils;

namespace Core.Audio
{
    /// <summary>
    /// Sound settings and one-shot sounds. The music and sound-effect switches are read from save
    /// data at start (both on by default); a sound is only logged, as no audio clips ship with the
    /// scripts.
    /// </summary>
    public class AudioManager : MonoSingleton<AudioManager>
    {
        private const string SFX_ENABLED_KEY = "audio_sfx_enabled";
        private const string MUSIC_ENABLED_KEY = "audio_music_enabled";

        private bool m_sfxEnabled = true;
        private bool m_musicEnabled = true;

        /// <summary>
        /// True while sound effects or music are on.
        /// </summary>
        public bool AudioEnabled
        {
            get { return m_sfxEnabled || m_musicEnabled; }
        }

        public bool SFXEnabled
        {
            get { return m_sfxEnabled; }
        }

        public bool MusicEnabled
        {
            get { return m_musicEnabled; }
        }

        protected override void Init()
        {
            m_sfxEnabled = SaveDataManager.GetBool(SFX_ENABLED_KEY, true);
            m_musicEnabled = SaveDataManager.GetBool(MUSIC_ENABLED_KEY, true);
        }

        /// <summary>
        /// save keeps the choice for the next start; without it the change lasts until the next
        /// call (for example while an interstitial plays).
        /// </summary>
        public void SetMusicEnable(bool enable, bool save)
        {
            m_musicEnabled = enable;
            if (save)
            {
                SaveDataManager.SetBool(MUSIC_ENABLED_KEY, enable);
            }
            Debugger.Log("Music " + (enable ? "on" : "off"), Debugger.Severity.MESSAGE, Debugger.Category.AUDIO);
        }

        public void SetSFXEnable(bool enable, bool save)
        {
            m_sfxEnabled = enable;
            if (save)
            {
                SaveDataManager.SetBool(SFX_ENABLED_KEY, enable);
            }
            Debugger.Log("Sound effects " + (enable ? "on" : "off"), Debugger.Severity.MESSAGE, Debugger.Category.AUDIO);
        }

        /// <summary>
        /// Plays the sound audioId once on the channel at the volume (0 to 1); nothing while sound
        /// effects are off.
        /// </summary>
        public void PlayOneShot(string audioId, int channel = 0, float volume = 1)
        {
            if (!m_sfxEnabled)
            {
                return;
            }
            Debugger.Log("Play " + audioId + " (channel " + channel + ", volume " + volume.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")", Debugger.Severity.MESSAGE, Debugger.Category.AUDIO);
        }
    }
}
