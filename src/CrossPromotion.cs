/*
 * Plays cross-promotion ads for one location, either as a video streamed from a URL into a
 * RawImage or as a downloaded still image shown for a timed period, and then moves on to the next
 * ad. Initialize must run first to fetch the location settings. PlayAd checks for an ad and a
 * network connection and hands off to PlayAdInternal, which starts the image download, chooses the
 * video or the static path, and advances the loop counter. A play ends in WaitTime or at the end
 * of PlayVideo, both of which fire the played callback and, in continued-play mode, call
 * CheckWhatPlayNext to start the next ad, which makes a cycle. While another ad is being shown,
 * its show events mute the video's audio source and then unmute it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

using Core.Ads;
using static Core.Analytics.Dispatcher;
using Core.Utils.WebImage;

using KangaObjects;

using UI;


public class CrossPromotion : Core.Utils.RequestBaseBehaviour
{
    private const string AUDIO_SFX_CONFIRM = "AUDIO_SFX_CONFIRM";
    /// <summary>
    /// Length in seconds of the alpha ramp at the start and end of a video in continued-play mode;
    /// Fade divides it by Time.fixedDeltaTime to turn it into a frame count.
    /// </summary>
    private const float FADE_TIME = 0.5f;

    [SerializeField] private RawImage m_image;
    [SerializeField] private GameObject m_visualContainer;
    [SerializeField] private LoadingSpinnerWidget m_loadingSpinner;

    private VideoPlayer m_videoPlayer;
    private VideoSource m_videoSource;

    /// <summary>
    /// Counts how many times the current ad has already played again. AfterPlayActions raises it
    /// until the location's loop count is reached and then resets it to 0, and a nonzero value
    /// makes the next play a replay.
    /// </summary>
    private int m_currentLoopCounter = 0;

    private AudioSource m_audioSource;

    private Kanga.CrossPromotionLocation m_adLocation;


    /// <summary>
    /// True makes each finished play start the next one and turns on fading; false plays once and
    /// keeps the video player for reuse.
    /// </summary>
    private bool m_continuedPlay;

    private System.Action m_videoPlayedCallback;
    private System.Action m_videoErrorCallback;

    /// <summary>
    /// m_texture and m_imageLoading are written by LoadImage's callbacks and polled by
    /// StartStaticAd; m_imageLoading stays true while a download is pending.
    /// </summary>
    private Texture2D m_texture;
    private bool m_imageLoading;
    private List<VisualDependency> m_visualDependencies;

    /// <summary>
    /// Pairs a GameObject with the active state it should have while the ad is shown; Hide gives it
    /// the opposite state.
    /// </summary>
    public struct VisualDependency
    {
        public VisualDependency (bool s, GameObject g)
        {
            show = s;
            gameObject = g;
        }

        public bool show;
        public GameObject gameObject;
    }

    protected override void Awake()
    {
        base.Awake();
        Core.Events.AdEvents.AdStartedShow += HandleAdStartedShow;
        Core.Events.AdEvents.AdShown += HandleAdShown;
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();
        Core.Events.AdEvents.AdStartedShow -= HandleAdStartedShow;
        Core.Events.AdEvents.AdShown -= HandleAdShown;
    }


    /// <summary>
    /// Must be called before PlayAd or HasVideosToShow. The dependency list may be null, and then
    /// Show and Hide only toggle the container.
    /// </summary>
    public void Initialize(string location, List<VisualDependency> visualDependencies = null)
    {
        m_visualDependencies = visualDependencies;

        // This can be null when the manager has no settings for the location; HasVideosToShow
        // checks for that, while GetCurrentAdAnalyticName and PressedAdd dereference it directly
        // and so need a location found here.
        m_adLocation = Core.Utils.MonoSingleton<Kanga.CrossPromotionManager>.Instance.GetLocationSettings(location);

        // Keeps the application running when it loses focus, so video preparation and the wait
        // timers carry on.
        Application.runInBackground = true;
    }


    public string GetCurrentAdAnalyticName()
    {
        return m_adLocation.GetAd().name;
    }
    //--------------------------------------------------------------------------------------------//


    public bool HasVideosToShow()
    {
        return m_adLocation != null && m_adLocation.CanShow();
    }


    public void PlayAd(System.Action videoPlayedCallback = null, System.Action videoErrorCallback = null, bool continuedPlay = true)
    {
        bool internetAvailable = Application.internetReachability != NetworkReachability.NotReachable;

        // With no ad or no network, the component hides itself if it has a container and otherwise
        // destroys its GameObject, and then invokes both supplied callbacks, the played one first.
        if (HasVideosToShow() && internetAvailable)
        {
            // The settings are stored only on this path, because WaitTime, PlayVideo and
            // LoadImageError read them later.
            m_continuedPlay = continuedPlay;
            m_videoPlayedCallback = videoPlayedCallback;
            m_videoErrorCallback = videoErrorCallback;
            PlayAdInternal();
        }
        else
        {
            if (m_visualContainer != null)
                Hide();
            else
                Destroy(gameObject);

            if (videoPlayedCallback != null)
                videoPlayedCallback();
            if (videoErrorCallback != null)
                videoErrorCallback();
        }
    }

    private void HandleAdStartedShow()
    {
        Mute(true);
    }


    private void HandleAdShown(string location)
    {
        Mute(false);
    }

    private void Mute(bool mute)
    {
        if (m_audioSource != null)
            m_audioSource.mute = mute;
    }


    /// <summary>
    /// Acts only in continued-play mode. The player is destroyed so that PlayVideo builds a new one
    /// and reads the audio settings again. The counter was already advanced by AfterPlayActions, so
    /// a nonzero value means the same ad repeats. With a loop count of 2 the counter goes 0→1, 1→2,
    /// then at 2 the index bumps and the counter resets, so one ad plays three times before the
    /// next.
    /// </summary>
    private void CheckWhatPlayNext()
    {
        if (m_continuedPlay)
        {
            if (m_videoPlayer != null)
            {
                Destroy(m_videoPlayer);
                m_videoPlayer = null;

                // Its audio source goes with it, also when a timed-out video left it in place.
                if (m_audioSource != null)
                {
                    Destroy(m_audioSource);
                    m_audioSource = null;
                }
            }

            bool replay = m_currentLoopCounter != 0;

            PlayAdInternal(replay);
        }
    }


    private void TryCacheNextVideo()
    {
        m_adLocation.CacheNext();
    }


    /// <summary>
    /// UpdateAd runs on every play, including replays. An empty ad shows nothing for the location's
    /// timer and then moves on.
    /// </summary>
    private void PlayAdInternal(bool replay = false)
    {
        m_adLocation.UpdateAd();

        if (m_adLocation.IsEmptyAd())
        {
            Hide();

            long timer = m_adLocation.GetTimer();

            StartCoroutine(WaitTime(timer));
            TryCacheNextVideo();
        }
        else
        {
            // A replay keeps the texture downloaded on the first play, so it neither hides the
            // view nor downloads the image again.
            if (!replay)
            {
                Hide();
                LoadImage();
                TryCacheNextVideo();
            }

            string path = m_adLocation.GetVideoPath();

            // No video path means a static image ad.
            if (path == null)
            {
                StartCoroutine(StartStaticAd());
            }
            else StartCoroutine(PlayVideo(path));
        }

        // Runs right after the coroutines start, so the index and the counter are already advanced
        // while the ad is still playing.
        AfterPlayActions();
    }
    //--------------------------------------------------------------------------------------------//


    private void AfterPlayActions()
    {
        int loopCount = m_adLocation.GetLoopCount();
        // A negative loop count makes the counter rise forever, and the index never bumps.
        bool infinityLoops = loopCount < 0;

        if (m_currentLoopCounter < loopCount || infinityLoops) //loop
        {
            m_currentLoopCounter++;
        }
        else //bump
        {
            m_adLocation.BumpIndex();
            m_currentLoopCounter = 0;
        }
    }
    //--------------------------------------------------------------------------------------------//


    private System.Collections.IEnumerator StartStaticAd()
    {
        // Waits for LoadImage's download to finish. It is also the fallback when video preparation
        // times out. A null texture, from a missing image path or a failed download, goes to
        // LoadImageError.
        while (m_imageLoading)
        {
            yield return null;
        }

        if (m_loadingSpinner != null)
            m_loadingSpinner.RequestReceived();

        if (m_texture == null)
        {
            LoadImageError();
        }
        else
        {
            Show();
            m_image.texture = m_texture;
            m_image.color = Color.white;
            StartWaitCoroutine();
        }
    }
    //--------------------------------------------------------------------------------------------//


    private void StartWaitCoroutine()
    {
        // The timer is in milliseconds. A value of 0 or less falls back to the game settings'
        // backup display time.
        long timer = m_adLocation.GetTimer();

        if (timer > 0)
        {
            StartCoroutine(WaitTime(timer));
        }
        else
        {
            GameSettings gameSettings = Core.Utils.MonoSingleton<Kanga.GameSettingsManager>.Instance.GetGameSettings();
            GameSettings.CrossPromotionSettings cpSettings = gameSettings.crossPromotionSettings;
            StartCoroutine(WaitTime(cpSettings.ambientImageBackupDisplayTime));
        }
    }
    //--------------------------------------------------------------------------------------------//


    private void LoadImage()
    {
        string path = m_adLocation.GetImage();
        // Cleared first so that the previous ad's texture is not shown if this download fails.
        m_texture = null;

        m_imageLoading = true;

        // With no image path, loading ends at once and leaves m_texture null.
        if (path == null)
        {
            m_imageLoading = false;
        }
        else
        {
            if (m_loadingSpinner != null)
                m_loadingSpinner.RequestSent();

            ImageRequest(
                path,
                (WebImage.ServerImage downloadedImage) =>
                {
                    m_texture = downloadedImage.texture;
                    m_imageLoading = false;
                },
                (string reason) =>
                {
                    m_imageLoading = false;
                    m_texture = null;
                },
                null, GetInstanceID().ToString(), Kanga.CrossPromotionManager.MaxWaitTime
                );
        }
    }
    //--------------------------------------------------------------------------------------------//


    private void LoadImageError()
    {
        // Does not call CheckWhatPlayNext, so the continued-play cycle stops here.
        Hide();

        if (m_videoErrorCallback != null)
            m_videoErrorCallback();
    }
    //--------------------------------------------------------------------------------------------//

    /// <summary>
    /// Just a general wait time
    /// </summary>
    /// <param name="ms">How long to wait in milliseconds</param>
    private System.Collections.IEnumerator WaitTime(long ms)
    {
        // For example, 5000 ms becomes a 5 second wait.
        float seconds = ms / 1000f;
        yield return new WaitForSeconds(seconds);

        if (m_videoPlayedCallback != null)
            m_videoPlayedCallback();

        CheckWhatPlayNext();
    }


    private System.Collections.IEnumerator PlayVideo(string videoPath)
    {
        // A single play reuses the existing player. In continued play, CheckWhatPlayNext has
        // destroyed the player, so it is built again here.
        if (m_videoPlayer == null)//save the garbage collector
        {
            m_videoPlayer = gameObject.AddComponent<VideoPlayer>();
            m_videoPlayer.playOnAwake = false;

            // When the location is muted or game audio is off, no AudioSource is created and audio
            // track 0 is disabled; otherwise the track is routed into a new AudioSource.
            if (m_adLocation.Muted ||
                !Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.AudioEnabled)
            {
                m_videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
                m_videoPlayer.EnableAudioTrack(0, false);
            }
            else
            {
                m_audioSource = gameObject.AddComponent<AudioSource>();
                m_audioSource.playOnAwake = false;

                m_videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
                m_videoPlayer.EnableAudioTrack(0, true);
                m_videoPlayer.SetTargetAudioSource(0, m_audioSource);
            }
        }

        m_videoPlayer.source = VideoSource.Url;
        m_videoPlayer.url = videoPath;
        m_videoPlayer.Prepare();

        // The spinner is told here only if LoadImage did not already send a request for an image.
        if (m_loadingSpinner != null && !m_imageLoading && m_adLocation.GetImage() == null)
        {
            Debug.Log("request sent from video");
            m_loadingSpinner.RequestSent();
        }

        // Counts seconds of frame time. Past MaxWaitTime the video is dropped for the static
        // image.
        float timer = 0;
        while (!m_videoPlayer.isPrepared)
        {
            timer += Time.deltaTime;

            if (timer > Kanga.CrossPromotionManager.MaxWaitTime)
            {
                m_videoPlayer.Stop();
                StartCoroutine(StartStaticAd());
                yield break;
            }

            yield return null;
        }

        Show();
        // Continued play starts fully transparent, and Fade brings the alpha in.
        m_image.color = m_continuedPlay ? new Color(1, 1, 1, 0) : Color.white;
        m_image.texture = m_videoPlayer.texture;

        if (m_loadingSpinner != null)
            m_loadingSpinner.RequestReceived();

        //GO FOR THE LAUNCH
        m_videoPlayer.Play();


        if (!m_adLocation.Muted &&
            Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.AudioEnabled &&
            !Core.Utils.MonoSingleton<Core.Ads.AdsManager>.Instance.IsCrossPromotionInterstitialActive())
        {
            m_audioSource.Play();
        }

        // Runs once per frame until playback ends.
        while (m_videoPlayer.isPlaying)
        {
            if (m_continuedPlay)
                Fade();

            yield return null;
        }

        // A single play keeps the player for the next PlayAd, and the audio source it plays
        // through with it.
        if (m_audioSource != null && m_continuedPlay)
        {
            Destroy(m_audioSource);
            m_audioSource = null;
        }

        if (m_videoPlayedCallback != null)
            m_videoPlayedCallback();

        CheckWhatPlayNext();
    }


    public void Fade()
    {
        // The count of frames to the nearer end of the clip is the smaller of frames played and
        // frames left, so alpha rises at the start and falls at the end. At a fixed step of 0.02
        // the ramp is 25 frames; at frame 10 of 300 the count is 10, giving an alpha of 0.4.
        long remaining = (long)m_videoPlayer.frameCount - m_videoPlayer.frame;
        remaining = Mathf.Min((int)m_videoPlayer.frame, (int)remaining);
        double normalizedFade = FADE_TIME / Time.fixedDeltaTime;

        if (remaining < normalizedFade)
        {
            float a = Mathf.Clamp(remaining / (float)normalizedFade, 0, 1);
            m_image.color = new Color(1, 1, 1, a);
        }
        else
        {
            m_image.color = Color.white;
        }
    }


    public void Hide()
    {
        if (m_visualContainer != null)
            m_visualContainer.SetActive(false);

        if (m_visualDependencies != null)
        {
            foreach (VisualDependency visualDep in m_visualDependencies)
            {
                // Each dependency gets the opposite of the state Show gives it.
                visualDep.gameObject.SetActive(!visualDep.show);
            }
        }
    }


    public void Show()
    {
        if (m_visualContainer != null)
            m_visualContainer.SetActive(true);

        if (m_visualDependencies != null)
        {
            foreach (VisualDependency visualDep in m_visualDependencies)
            {
                visualDep.gameObject.SetActive(visualDep.show);
            }
        }
    }


    /// <summary>
    /// Plays the confirm sound and opens the current location's action URL.
    /// </summary>
    public void PressedAdd()
    {
        Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(AUDIO_SFX_CONFIRM);

        string url = m_adLocation.GetActionUrl();

        Application.OpenURL(url);
    }

    protected override void OnDisable()
    {
        // Stops pending waits and videos, so their callbacks do not fire, and nothing resumes when
        // the component is enabled again.
        StopAllCoroutines();
    }
}
