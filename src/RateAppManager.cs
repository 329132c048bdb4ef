/*
 * Decides when to show a rate-the-app popup and remembers the player's answer between launches.
 * Init loads the saved flags and counter from a JSON file in the persistent data folder, counts
 * one more session, saves, and reports that count to the MenuObserver. When game settings arrive,
 * RetrieveSettings registers four interests with the MenuObserver, each tied to its own
 * TriggerGroup. Notify marks a group, and once all four are marked it shows the popup and clears
 * the marks. Review and "not now" choices update the fields and are saved through
 * WriteOutSettings.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using Core.Utils;


public class RateAppManager : MonoSingleton<RateAppManager>, MenuObserver.IDelegate
{
    const string SAVE_FILE = "rate_app_settings.txt";
    const string APP_REVIEWED = "APP_REVIEWED";
    const string APP_RATED_POSITIVE = "APP_RATED_POSITIVE";
    const string SESSIONS_SINCE_RATING_NOT_NOW_KEY = "SESSIONS_SINCE_RATING_NOT_NOW";

    const string MIN_IOS_VERSION_FOR_NATIVE_RATING = "10.3";

    const int NUM_INTERESTS = 4;

    /// <summary>
    /// Holds one flag per interest, in the same order as interests[0..3] in RetrieveSettings.
    /// Notify reads every entry; RetrieveSettings creates the entries.
    /// </summary>
    TriggerGroup[] m_triggers = new TriggerGroup[NUM_INTERESTS];
    int m_sessionsSinceRatingNotNow = 0;

    ScreenID m_popupScreen = ScreenID.NONE;
    
    bool m_appReviewed = false;
    bool m_appRatedPositiveNotNow = false;

    System.Action m_leftFeedbackCallback;
    System.Action m_nativeReviewShownCallback;
    
    protected override void Init()
    {
        string filePath = Path.Combine(Application.persistentDataPath, SAVE_FILE);
        if (File.Exists(filePath))
        {
            string contents = File.ReadAllText(filePath);
            Hashtable hashTable = JSON.JsonDecode(contents) as Hashtable;
            if (hashTable != null)
            {
                // Each value is read with a nullable cast, so a missing key leaves the field's
                // default in place.
                m_appReviewed = (bool?)hashTable[APP_REVIEWED] ?? m_appReviewed;
                m_appRatedPositiveNotNow = (bool?)hashTable[APP_RATED_POSITIVE] ?? m_appRatedPositiveNotNow;
                m_sessionsSinceRatingNotNow = (int?)hashTable[SESSIONS_SINCE_RATING_NOT_NOW_KEY] ?? m_sessionsSinceRatingNotNow;
            }
        }

        // Counted and saved on every launch. After "not now" resets the counter to 0, three later
        // launches bring it to 3.
        m_sessionsSinceRatingNotNow++;
        WriteOutSettings();

        // Pushes the current count so the SESSIONS_SINCE_RATING_NOT_NOW interest can compare it
        // against its threshold.
        MonoSingleton<MenuObserver>.Instance.FireTrigger(MenuObserver.Triggers.SESSIONS_SINCE_RATING_NOT_NOW, m_sessionsSinceRatingNotNow);
    }
    
    public void SetPopupScreen(ScreenID screen)
    {
        m_popupScreen = screen;
    }

    void WriteOutSettings()
    {
        string filePath = Path.Combine(Application.persistentDataPath, SAVE_FILE);
        Hashtable hashTable = new Hashtable();
        hashTable.Add(APP_REVIEWED, m_appReviewed);
        hashTable.Add(APP_RATED_POSITIVE, m_appRatedPositiveNotNow);
        hashTable.Add(SESSIONS_SINCE_RATING_NOT_NOW_KEY, m_sessionsSinceRatingNotNow);
        string json = JSON.JsonEncode(hashTable);

        // The old file is deleted first because AppendText would otherwise add the new JSON after
        // the old contents.
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }
        StreamWriter writeFile = File.AppendText(filePath);
        writeFile.Write(json);
        writeFile.Close();
    }



    protected override void Awake()
    {
        base.Awake();
        // Thresholds and store links come from game settings, so interests are registered only
        // once this event fires.
        Kanga.Utils.KangaEvents.GameSettingsUpdated += HandleReceivedGameSettings;
    }

    void HandleReceivedGameSettings()
    {
        // Unsubscribes on first delivery, so later settings updates do not register the interests
        // again.
        Kanga.Utils.KangaEvents.GameSettingsUpdated -= HandleReceivedGameSettings;
        RetrieveSettings();
    }

    public void RetrieveSettings()
    {
        // An already reviewed app gets no interests registered, so nothing here schedules the
        // popup.
        if (m_appReviewed)
            return;
        KangaObjects.GameSettings gameSettings = MonoSingleton<Kanga.GameSettingsManager>.Instance.GetGameSettings();

        MenuObserver.Interest[] interests = new MenuObserver.Interest[NUM_INTERESTS];

        for (int i = 0; i < m_triggers.Length; i++)
        {
            // Existing groups are reused, so a flag already set is kept across a repeated
            // registration.
            if (m_triggers[i] == null)
                m_triggers[i] = new TriggerGroup();
        }
        
        // GREATER with the setting minus one means "at least the setting". A
        // ratingSessionsSinceUpdate of 5 becomes "greater than 4", which is met at 5.
        interests[0] = MenuObserver.GenerateInterest(m_popupScreen, MenuObserver.Triggers.SESSIONS_SINCE_UPDATE, Core.Utils.Operator.GREATER, gameSettings.ratingsSettings.ratingSessionsSinceUpdate - 1, m_triggers[0]);
        interests[1] = MenuObserver.GenerateInterest(m_popupScreen, MenuObserver.Triggers.SESSIONS_SINCE_RATING_NOT_NOW, Core.Utils.Operator.GREATER, gameSettings.ratingsSettings.ratingSessionsSinceNotNow - 1, m_triggers[1]);
        interests[2] = MenuObserver.GenerateInterest(m_popupScreen, MenuObserver.Triggers.TIMES_HIGHSCORE_BEATEN, Core.Utils.Operator.GREATER, gameSettings.ratingsSettings.ratingTimesHighScoreBeaten - 1, m_triggers[2]);
        interests[3] = MenuObserver.GenerateInterest(m_popupScreen, MenuObserver.Triggers.COMPLETED_CHALLENGE, Core.Utils.Operator.GREATER, gameSettings.ratingsSettings.ratingChallenges - 1, m_triggers[3]);
        
        
        MenuObserver.Observer observer = new MenuObserver.Observer();
        observer.name = name;
        observer.interests = interests;
        observer.observerInterface = this;

        MonoSingleton<MenuObserver>.Instance.RegisterInterests(observer);
    }

    public bool IsAppReviewed()
    {
        return m_appReviewed;
    }

    public bool IsRatedPositive()
    {
        return m_appRatedPositiveNotNow;
    }

    public void SetAppRatedPositiveNotNow()
    {
        m_appRatedPositiveNotNow = true;
        m_sessionsSinceRatingNotNow = 0;
        WriteOutSettings();
    }

    public void SetAppReviewed()
    {
        m_appReviewed = true;
        WriteOutSettings();
    }

    public void OpenReview(System.Action leftFeedbackCallback, System.Action nativeReviewShown)
    {
        m_leftFeedbackCallback = leftFeedbackCallback;
        m_nativeReviewShownCallback = nativeReviewShown;
        SetAppReviewed();
        OpenReviewPage(); //We confirmed they want to review so submit review now. 
    }

    protected void NativeReviewFailedCallback()
    {
    }

    protected void OpenReviewPage()
    {
        Application.OpenURL(AppStoreURL());
        if (m_leftFeedbackCallback != null)
        {
            m_leftFeedbackCallback();
        }
    }

    /// <summary>
    /// Runs the caller's callback, then records a positive "not now", which resets the session
    /// count to zero and saves.
    /// </summary>
    protected void NativeReviewShown()
    {
        if (m_nativeReviewShownCallback != null)
        {
            m_nativeReviewShownCallback();
        }
        SetAppRatedPositiveNotNow();
    }

    private void NativeReviewCouldNotShow()
    {
        SetAppReviewed();
    }

    public void GoToRateUsPage()
    {
        Application.OpenURL(AppStoreURL());
    }

    /// <summary>
    /// Picks the store link for the running platform. Any platform other than Android or iPhone
    /// gets the generic link.
    /// </summary>
    private string AppStoreURL()
    {
        string url = "";
        KangaObjects.GameSettings gameSettings = MonoSingleton<Kanga.GameSettingsManager>.Instance.GetGameSettings();
        if (Application.platform == RuntimePlatform.Android)
        {
            url = gameSettings.links.appstoreAndroidURL;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            url = gameSettings.links.appstoreIOSURL;
        }
        else
        {
            url = gameSettings.links.appstoreURL;
        }
        return url;
    }

    /// <summary>
    /// Saves the current state whichever button closed the popup; the button index is not read.
    /// </summary>
    public void PopupClosed(int buttonIndex)
    {
        WriteOutSettings();
    }
        
    /// <summary>
    /// data is the TriggerGroup that was given to GenerateInterest for the interest that fired.
    /// Null data marks nothing but still runs the all-set check.
    /// </summary>
    public void Notify(object data)
    {
        bool showRateApp = false;

        if (data != null)
        {
            ((TriggerGroup)data).triggered = true;
        }

        bool allTrue = true;
        for (int i = 0; i < m_triggers.Length; i++)
        {
            if (!m_triggers[i].triggered)
            {
                allTrue = false;
            }
        }

        if (allTrue)
        {
            showRateApp = true;
        }

        // Clearing every flag after showing means all four interests must fire again before the
        // popup returns.
        if (showRateApp)
        {
            SendShowRateAppEvent();
            for (int i = 0; i < m_triggers.Length; i++)
            {
                for (int j = 0; j < m_triggers.Length; j++)
                {
                    m_triggers[i].triggered = false;
                }
            }
        }
    }

    public virtual void SendShowRateAppEvent()
    {
        PopupBase.ShowPopup<UI.Popups.PopupRateApp>(UI.Popups.PopupRateApp.PREFAB_NAME, PopupClosed);
    }
    
    
    class TriggerGroup
    {
        public bool triggered;
    }


}
