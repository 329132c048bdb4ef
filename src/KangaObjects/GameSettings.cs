/*
 * Defines the settings document the server holds for one game: GameSettings is the root, and each
 * of its fields holds a nested settings object or a plain value. Every class registers its fields
 * under string keys in AddMappings, and the root registers each nested object under one key, so
 * the keys form a tree that mirrors the fields. IsNewer adds one gate in front of the base check:
 * a document whose gameID differs from the game id in the Server singleton's AuthDetails is never
 * treated as newer. Several keys differ from the fields they are tied to, so the key strings, not
 * the C# names, are what must match the data.
 */
using Kanga;
using System.Collections.Generic;
using UnityEngine;

namespace KangaObjects
{
    /// <summary>
    /// Fields with initializers start as live default objects or values. The others
    /// (pushNotificationInfos, inProgressPushNotificationInfos, crossPromotionSettings,
    /// analyticsSamplingSettings, userAdquisitionEventsSettings, adsPlacementProvider, adSettings,
    /// onboardingLevelSkipSettings) start as null, so code that reads them must allow for null.
    /// </summary>
    [System.Serializable]
    public class GameSettings : ServerObjectDocument
    {
        /// <summary>
        /// Returns false when this document belongs to another game, and otherwise returns whatever
        /// the base class decides. Example: with authGameId "g1" and gameID "g2" the result is
        /// false even if the base would say true; with both set to "g1" the base alone decides.
        /// </summary>
        public override bool IsNewer(ServerObjectBase serverObjectBase)
        {
            // String != compares by value, so a null gameID counts as different from any non-null
            // auth id. The check runs before the base call, so a document for another game never
            // reaches the base comparison.
            if (this.gameID != Core.Utils.MonoSingleton<Server>.Instance.AuthDetails.authGameId)
            {
                return false;
            }
                
            return base.IsNewer(serverObjectBase);
        }

        /// <summary>
        /// This value is compared with the auth game id in IsNewer, so it decides whether the rest
        /// of the document is accepted at all.
        /// </summary>
        public string gameID;
        /// <summary>
        /// Starts as "default" rather than null.
        /// </summary>
        public string abGroup = "default";
        public PushNotificationInfo[] pushNotificationInfos;
        public PushNotificationInfo[] inProgressPushNotificationInfos;
        public CrossPromotionSettings crossPromotionSettings;
        public Links links = new Links();
        public RatingsSettings ratingsSettings = new RatingsSettings();
        public XPSystemSettings xpSystemSettings = new XPSystemSettings();
        public MutationHistorySettings mutationHistorySettings = new MutationHistorySettings();
        public SlowDeviceCheckSettings slowDeviceCheckSettings = new SlowDeviceCheckSettings();
        public GDPR gdpr = new GDPR();
        public SaveDataManagerSettings saveDataManagerSettings = new SaveDataManagerSettings();
        public QuestSettings questSettings = new QuestSettings();

        public SubscriptionSettings subscriptionSettings = new SubscriptionSettings();

        public long imageCacheTimeout = 100000000;
        public AnalyticsSamplingSettings analyticsSamplingSettings;
        public UserAdquisitionsEventsSettings userAdquisitionEventsSettings;
        public long serverProcessingWaitTime = 30000;

        public AdsPlacementProvider adsPlacementProvider;

        public AdSettings adSettings;
        public OnboardingLevelSkipSettings onboardingLevelSkipSettings;

        public PaletteGameSettings paletteGameSettings = new PaletteGameSettings();

        #region Mappings
        /// <summary>
        /// base.AddMappings runs first, so the document-level mappings of ServerObjectDocument are
        /// added before these. Each lambda reads the field at the time it is invoked, not when it
        /// is registered, so a field that is reassigned later is still seen through its mapping.
        /// </summary>
        protected override void AddMappings()
        {
            base.AddMappings();
            // Every call in this method passes false explicitly as the third argument. Several
            // nested types below use the two-argument form, so check which form a new mapping
            // should follow.
            AddMapping<string>("gameID", () => this.gameID, false);
            AddMapping<string>("abGroup", () => this.abGroup, false);
            AddMapping<PushNotificationInfo[]>("pushNotificationInfos", () => this.pushNotificationInfos, false);
            AddMapping<PushNotificationInfo[]>("inProgressPushNotificationInfos", () => this.inProgressPushNotificationInfos, false);
            // The key is "crossPromotionGlobalSettings", not the field name, so renaming the field
            // leaves the key unchanged.
            AddMapping<CrossPromotionSettings>("crossPromotionGlobalSettings", () => this.crossPromotionSettings, false);
            AddMapping<Links>("links", () => this.links, false);
            AddMapping<RatingsSettings>("ratingsSettings", () => this.ratingsSettings, false);
            AddMapping<XPSystemSettings>("xpSystemSettings", () => this.xpSystemSettings, false);
            AddMapping<MutationHistorySettings>("mutationHistorySettings", () => this.mutationHistorySettings, false);
            AddMapping<SlowDeviceCheckSettings>("slowDeviceCheckSettings", () => this.slowDeviceCheckSettings, false);
            // The key "analyticsSampling" is shorter than the field name
            // analyticsSamplingSettings.
            AddMapping<AnalyticsSamplingSettings>("analyticsSampling", () => this.analyticsSamplingSettings, false);
            AddMapping<UserAdquisitionsEventsSettings>("userAdquisitionEventsSettings", () => this.userAdquisitionEventsSettings, false);
            AddMapping<GDPR>("gdpr", () => this.gdpr, false);
            AddMapping<SaveDataManagerSettings>("saveDataManagerSettings", () => this.saveDataManagerSettings, false);
            AddMapping<QuestSettings>("questSettings", () => this.questSettings, false);
            AddMapping<SubscriptionSettings>("subscriptionSettings", () => this.subscriptionSettings, false);
            AddMapping<long>("imageCacheTimeout", () => this.imageCacheTimeout, false);
            // The key is the plural "adsPlacementProviders", but it is tied to a single
            // AdsPlacementProvider object, not an array.
            AddMapping<AdsPlacementProvider>("adsPlacementProviders", () => this.adsPlacementProvider, false);
            AddMapping<long>("serverProcessingWaitTime", () => this.serverProcessingWaitTime, false);
            AddMapping<AdSettings>("adSettings", () => this.adSettings, false);
            AddMapping<OnboardingLevelSkipSettings>("onboardingLevelSkipSettings", () => this.onboardingLevelSkipSettings, false);
            AddMapping<PaletteGameSettings>("paletteGameSettings", () => this.paletteGameSettings, false);

        }
        #endregion

        /// <summary>
        /// All five strings start as string.Empty, so a new instance holds no null strings. Each
        /// key matches its field name.
        /// </summary>
        [System.Serializable]
        public class Links : ServerObjectBase
        {
            public string appstoreAmazonURL = string.Empty;
            public string appstoreIOSURL = string.Empty;
            public string appstoreAndroidURL = string.Empty;
            public string appstoreURL = string.Empty;
            public string shareLink = string.Empty;

            #region Mappings
            protected override void AddMappings()
            {
                AddMapping<string>("appstoreAmazonURL", () => this.appstoreAmazonURL, false);
                AddMapping<string>("appstoreIOSURL", () => this.appstoreIOSURL, false);
                AddMapping<string>("appstoreAndroidURL", () => this.appstoreAndroidURL, false);
                AddMapping<string>("appstoreURL", () => this.appstoreURL, false);
                AddMapping<string>("shareLink", () => this.shareLink, false);
            }
            #endregion
        }

        /// <summary>
        /// The five counters default to 2 and the two flags default to false.
        /// </summary>
        [System.Serializable]
        public class RatingsSettings : ServerObjectBase
        {
            public int ratingReviewThreshold = 2;
            public int ratingSessionsSinceUpdate = 2;
            public int ratingSessionsSinceNotNow = 2;
            public int ratingTimesHighScoreBeaten = 2;
            public int ratingChallenges = 2;
            public bool nativeRating;
            public bool tryShowNativeReviewFirst;

            #region Mappings
            protected override void AddMappings()
            {
                AddMapping<int>("ratingReviewThreshold", () => this.ratingReviewThreshold, false);
                // The key is spelled "ratingSessionSinceUpdate", singular, while the field is
                // ratingSessionsSinceUpdate, plural. Data must use the singular key.
                AddMapping<int>("ratingSessionSinceUpdate", () => this.ratingSessionsSinceUpdate, false);
                AddMapping<int>("ratingSessionsSinceNotNow", () => this.ratingSessionsSinceNotNow, false);
                AddMapping<int>("ratingTimesHighScoreBeaten", () => this.ratingTimesHighScoreBeaten, false);
                AddMapping<int>("ratingChallenges", () => this.ratingChallenges, false);
                AddMapping<bool>("nativeRating", () => this.nativeRating, false);
                AddMapping<bool>("tryShowNativeReviewFirst", () => this.tryShowNativeReviewFirst, false);
            }
            #endregion
        }

#region XP System
/// <summary>
/// This class is written at namespace indentation but is still nested inside GameSettings, as are
/// the types after it. That is why its members name GameSettings.CustomiseCatergies and
/// GameSettings.XPGiveAways. xpSystemOn and giveXpForever default to true, and the float tunings
/// default to 0.
/// </summary>
[System.Serializable]
public class XPSystemSettings : ServerObjectBase
{
    public bool xpSystemOn = true;
    /// <summary>
    /// Both arrays start as null, and nothing here gives them a length.
    /// </summary>
    public GameSettings.CustomiseCatergies[] customiseSettings;
    public GameSettings.XPLevelSettings[] xpLevelSettings;
    /// <summary>
    /// Created here so the object is never null on a new instance, unlike the two arrays above.
    /// </summary>
    public XPGiveAways xpGiveAways = new GameSettings.XPGiveAways();
    public float xpBarMaxWaitTime = 0;
    public float xpBarValueToGivePerFrame;
    public float xpDoubleButtonShowPercentage = 0; // out of 100
    public float xpModifier = 0;
    public int delayLaterButtonForXLevels;
    public int forceFTUEAfterXLevels;
    public bool twoStageUnlockReroll;
    public bool watchVideoToEquip;
    public string[] groupIDsToExcludeFromRewardSequence;
    public string[] groupIDsToExcludeFromCustomisationScreen;
    public int videoForLevelUpXPRange;
    public bool giveXpForever = true;
    public bool giveRemainingXpAfterLevelUp;
    public bool secondRewardUnlockFreeWithNoAds;

    #region Mappings
    /// <summary>
    /// Every field of the class is registered, under a key equal to its field name. The call order
    /// differs from the field order (xpSystemOn comes fourth), which has no effect on which key
    /// maps to which field.
    /// </summary>
    protected override void AddMappings()
    {
        AddMapping<CustomiseCatergies[]>("customiseSettings", () => this.customiseSettings, false);
        AddMapping<XPLevelSettings[]>("xpLevelSettings", () => this.xpLevelSettings, false);
        AddMapping<float>("xpBarMaxWaitTime", () => this.xpBarMaxWaitTime, false);
        AddMapping<bool>("xpSystemOn", () => this.xpSystemOn, false); 
        AddMapping<float>("xpBarValueToGivePerFrame", () => this.xpBarValueToGivePerFrame, false);
        AddMapping<float>("xpDoubleButtonShowPercentage", () => this.xpDoubleButtonShowPercentage, false);
        AddMapping<float>("xpModifier", () => this.xpModifier, false);
        AddMapping<int>("delayLaterButtonForXLevels", () => this.delayLaterButtonForXLevels, false);
        AddMapping<int>("forceFTUEAfterXLevels", () => this.forceFTUEAfterXLevels, false);
        AddMapping<XPGiveAways>("xpGiveAways", () => this.xpGiveAways, false);
        AddMapping<bool>("twoStageUnlockReroll", () => this.twoStageUnlockReroll, false);
        AddMapping<bool>("watchVideoToEquip", () => this.watchVideoToEquip, false);
        AddMapping<string[]>("groupIDsToExcludeFromRewardSequence", () => this.groupIDsToExcludeFromRewardSequence, false);
        AddMapping<string[]>("groupIDsToExcludeFromCustomisationScreen", () => this.groupIDsToExcludeFromCustomisationScreen, false);
        AddMapping<int>("videoForLevelUpXPRange", () => this.videoForLevelUpXPRange, false);
        AddMapping<bool>("giveXpForever", () => this.giveXpForever, false);
        AddMapping<bool>("giveRemainingXpAfterLevelUp", () => this.giveRemainingXpAfterLevelUp, false);
        AddMapping<bool>("secondRewardUnlockFreeWithNoAds", () => this.secondRewardUnlockFreeWithNoAds, false);

    }
    #endregion
}

/// <summary>
/// Holds two strings, each under a key equal to its field name. The type name is used as spelled in
/// XPSystemSettings.customiseSettings.
/// </summary>
[System.Serializable]
public class CustomiseCatergies : ServerObjectBase
{
    public string customiseCategories;
    public string customiseCategoriesLocalisationName;

    #region Mappings
    protected override void AddMappings()
    {
        AddMapping<string>("customiseCategories", () => this.customiseCategories, false);
        AddMapping<string>("customiseCategoriesLocalisationName", () => this.customiseCategoriesLocalisationName, false);
    }
    #endregion
}

/// <summary>
/// Element type of XPSystemSettings.xpLevelSettings. Each element carries its own CategoryChance
/// array and CurrencyUnlocks object, so the data for one element is itself a small tree, and both
/// start as null.
/// </summary>
[System.Serializable]
public class XPLevelSettings : ServerObjectBase
{
    public int levelNumber;
    public int xpToComplete;
    public string unlockClientIDOverride;
    public CategoryChance[] categoryChance;
    public CurrencyUnlocks currencyUnlocks;

    #region Mappings
    protected override void AddMappings()
    {
        AddMapping<int>("levelNumber", () => this.levelNumber, false);
        AddMapping<int>("xpToComplete", () => this.xpToComplete, false);
        AddMapping<string>("unlockClientIDOverride", () => this.unlockClientIDOverride, false);
        AddMapping<CategoryChance[]>("categoryChance", () => this.categoryChance, false);
        AddMapping<CurrencyUnlocks>("currencyUnlocks", () => this.currencyUnlocks, false);
    }
    #endregion
}

/// <summary>
/// Pairs a category string with an integer percentage. Nothing in this class bounds the percentage
/// or relates it to other entries in the same array.
/// </summary>
[System.Serializable]
public class CategoryChance : ServerObjectBase
{
    public string category;
    public int percentage;

    #region Mappings
    protected override void AddMappings()
    {
        AddMapping<string>("category", () => this.category, false);
        AddMapping<int>("percentage", () => this.percentage, false);
    }
    #endregion
}

/// <summary>
/// Two strings under keys equal to their field names. XPSystemSettings creates an instance up
/// front, so these strings start as null inside a non-null object.
/// </summary>
[System.Serializable]
public class XPGiveAways : ServerObjectBase
{
    public string rateUs;
    public string giveAwayID;

    #region Mappings
    protected override void AddMappings()
    {
        AddMapping<string>("rateUs", () => this.rateUs, false);
        AddMapping<string>("giveAwayID", () => this.giveAwayID, false);
    }
    #endregion
}

/// <summary>
/// Wraps a single int array under the key "values". The array starts as null.
/// </summary>
[System.Serializable]
public class CurrencyUnlocks : ServerObjectBase
{
    public int[] values;

    #region Mappings
    protected override void AddMappings()
    {
        AddMapping<int[]>("values", () => this.values, false);
    }
    #endregion
}
#endregion

    /// <summary>
    /// Two integer tunings whose defaults, 28 and 100, stay in place whenever nothing else assigns
    /// them.
    /// </summary>
    [System.Serializable]
    public class SlowDeviceCheckSettings : ServerObjectBase
    {
        public int slowDeviceFrameThreshold = 28;
        public int slowDeviceFrameCountTest = 100;

        #region Mappings
        protected override void AddMappings()
        {
            AddMapping<int>("slowDeviceFrameThreshold", () => this.slowDeviceFrameThreshold, false);
            AddMapping<int>("slowDeviceFrameCountTest", () => this.slowDeviceFrameCountTest, false);
        }
        #endregion

    }

    /// <summary>
    /// Uses the two-argument AddMapping form throughout, unlike the root document. Both arrays
    /// start as null.
    /// </summary>
    [System.Serializable]
    public class AnalyticsSamplingSettings : ServerObjectBase
    {
        public string[] kangaMandatoryEvents;
        /// <summary>
        /// List here resolves to the nested non-generic class below, not to
        /// System.Collections.Generic.List, because that type takes a type argument.
        /// </summary>
        public List[] samplingLists;
        #region Mappings
        protected override void AddMappings()
        {
            AddMapping<string[]>("kangaMandatoryEvents", () => kangaMandatoryEvents);
            AddMapping<List[]>("samplingLists", () => samplingLists);
        }
        #endregion
        /// <summary>
        /// Each entry pairs an isWhiteList flag, false by default, with arrays of provider names
        /// and event names. Both arrays start as null.
        /// </summary>
        [System.Serializable]
        public class List : ServerObjectBase
        {
            public bool isWhiteList;
            public string[] providers;
            public string[] events;

            #region Mappings
            protected override void AddMappings()
            {
                AddMapping<bool>("isWhiteList", () => isWhiteList);
                AddMapping<string[]>("providers", () => providers);
                AddMapping<string[]>("events", () => events);
            }
            #endregion
        }
    }

    /// <summary>
    /// Seven fields share the UserAdquisitionEventData type, and each key repeats its field name
    /// exactly, including the leading Y. All seven start as null.
    /// </summary>
    [System.Serializable]
    public class UserAdquisitionsEventsSettings : ServerObjectBase
    {

        public UserAdquisitionEventData YAdsClickedInXMilliseconds;
        public UserAdquisitionEventData YRewardAdsWatchedInXMilliseconds;
        public UserAdquisitionEventData YPlayableAdsWatchedInXMilliseconds;
        public UserAdquisitionEventData YInterAdsWatchedInXMilliseconds;
        public UserAdquisitionEventData YAdsWatchedInXMilliseconds;
        public UserAdquisitionEventData YTimeSpentInXMilliseconds;
        public UserAdquisitionEventData YSessionsInXMilliseconds;

        #region Mappings
        protected override void AddMappings()
        {
            AddMapping<UserAdquisitionEventData>("YAdsClickedInXMilliseconds", () => this.YAdsClickedInXMilliseconds);
            AddMapping<UserAdquisitionEventData>("YRewardAdsWatchedInXMilliseconds", () => this.YRewardAdsWatchedInXMilliseconds);
            AddMapping<UserAdquisitionEventData>("YPlayableAdsWatchedInXMilliseconds", () => this.YPlayableAdsWatchedInXMilliseconds);
            AddMapping<UserAdquisitionEventData>("YInterAdsWatchedInXMilliseconds", () => this.YInterAdsWatchedInXMilliseconds);
            AddMapping<UserAdquisitionEventData>("YAdsWatchedInXMilliseconds", () => this.YAdsWatchedInXMilliseconds);
            AddMapping<UserAdquisitionEventData>("YTimeSpentInXMilliseconds", () => this.YTimeSpentInXMilliseconds);
            AddMapping<UserAdquisitionEventData>("YSessionsInXMilliseconds", () => this.YSessionsInXMilliseconds);
        }
        #endregion
        /// <summary>
        /// Two integers keyed "Y" and "X", both 0 by default. The parent's field names put Y before
        /// X in the same way.
        /// </summary>
        [System.Serializable]
        public class UserAdquisitionEventData : ServerObjectBase
        {
            public int Y;
            public int X;

            #region Mappings
            protected override void AddMappings()
            {
                AddMapping<int>("Y", () => Y);
                AddMapping<int>("X", () => X);
            }
            #endregion
        }
    }

    /// <summary>
    /// Both values default to 10, and each key matches its field name.
    /// </summary>
    [System.Serializable]
    public class MutationHistorySettings : ServerObjectBase
    {
        // the amount of time that must elapse after a mutation before the player is allowed
        // to get a new mutation in seconds.  
        public int defaultTimeOut = 10;

        // the consecutive amount of positive mutations allowed by default
        public int defaultPositiveMutationsCount = 10;

        #region Mappings
        protected override void AddMappings()
        {
            AddMapping<int>("defaultTimeOut", () => this.defaultTimeOut, false);
            AddMapping<int>("defaultPositiveMutationsCount", () =>  this.defaultPositiveMutationsCount, false);
        }
        #endregion
    }

    /// <summary>
    /// A single flag, false by default, registered with the two-argument AddMapping form.
    /// </summary>
    [System.Serializable]
    public class QuestSettings : ServerObjectBase
    {
        public bool shouldQuestsBeRandom;

        #region Mappings
        protected override void AddMappings()
        {
            AddMapping<bool>("shouldQuestsBeRandom", () => this.shouldQuestsBeRandom);
        }
        #endregion
    }

    /// <summary>
    /// sendDataToServer defaults to false. It is registered with the two-argument AddMapping form.
    /// </summary>
    [System.Serializable]
    public class SaveDataManagerSettings : ServerObjectBase
    {
        /// <summary>
        /// Flags whether or not to send the user's save data to the server
        /// </summary>
        public bool sendDataToServer;

        #region Mappings
        protected override void AddMappings()
        {
            AddMapping<bool>("sendDataToServer", () => this.sendDataToServer);
        }
        #endregion
    }

    /// <summary>
    /// Both times default to 0, videoCacheExpireTime starts at 0 without an initializer, and
    /// noAdsGivesBootAds defaults to true.
    /// </summary>
    [System.Serializable]
    public class CrossPromotionSettings : ServerObjectBase
    {
        public long maxAdDownloadTime = 0;
        public long ambientImageBackupDisplayTime = 0;
        public bool noAdsGivesBootAds = true;
        public long videoCacheExpireTime;

        #region Mappings
        protected override void AddMappings()
        {
            AddMapping<long>("maxAdDownloadTime", () => this.maxAdDownloadTime);
            // The key "imageBackupDisplayTime" drops the "ambient" prefix that the field name
            // carries.
            AddMapping<long>("imageBackupDisplayTime", () => this.ambientImageBackupDisplayTime);
            AddMapping<bool>("noAdsGivesBootAds", () => this.noAdsGivesBootAds);
            AddMapping<long>("videoCacheExpireTime", () => this.videoCacheExpireTime);
        }
        #endregion
    }

    /// <summary>
    /// All thirteen fields are registered, each under a key equal to its name, with the
    /// two-argument form. nativeRating here is separate from RatingsSettings.nativeRating, even
    /// though the two share a key name.
    /// </summary>
    [System.Serializable]
    public class GDPR : ServerObjectBase
    {
        public bool enabled;
        public bool allowNoConsent;
        public string[] euCountries;
        public bool useAltText;
        public bool nativeRating;
        public bool useOneTapGDPRPopUp;
        public int showGDPRReminderEveryX;
        /// <summary>
        /// The two location flags are independent booleans, and nothing in this class stops both
        /// from being true.
        /// </summary>
        public bool isReminderLocationTopOfScreen;
        public bool isReminderLocationMiddleOfScreen;
        public bool isGDPRReminderAutoClose;
        public float gdprAutoCloseTimer;
        public float interstitialGlobalCoolDownNoConsentMultiplier;
        public string privacyPolicyLink;

        #region Mappings
        protected override void AddMappings()
        {
            AddMapping<bool>("enabled", () => enabled);
            AddMapping<bool>("allowNoConsent", () => allowNoConsent);
            AddMapping<string[]>("euCountries", () => euCountries);
            AddMapping<bool>("useAltText", () => useAltText);
            AddMapping<bool>("nativeRating", () => nativeRating);
            AddMapping<bool>("useOneTapGDPRPopUp", () => useOneTapGDPRPopUp);
            AddMapping<int>("showGDPRReminderEveryX", () => showGDPRReminderEveryX);
            AddMapping<bool>("isReminderLocationTopOfScreen", () => isReminderLocationTopOfScreen);
            AddMapping<bool>("isReminderLocationMiddleOfScreen", () => isReminderLocationMiddleOfScreen);
            AddMapping<bool>("isGDPRReminderAutoClose", () => isGDPRReminderAutoClose);
            AddMapping<float>("gdprAutoCloseTimer", () => gdprAutoCloseTimer);
            AddMapping<float>("interstitialGlobalCoolDownNoConsentMultiplier", () => interstitialGlobalCoolDownNoConsentMultiplier);
            AddMapping<string>("privacyPolicyLink", () => privacyPolicyLink);
        }
        #endregion
    }

    /// <summary>
    /// loopBootsUntilShow defaults to true and trialPeriodLength to 3. The other numbers default to
    /// 0, the flags to false, and the strings and fullScreenSettings to null.
    /// </summary>
    [System.Serializable]
    public class SubscriptionSettings : ServerObjectBase
    {
        public string productID;
        public string androidProductID;
        public string privacyAndTermsLink;
        public bool showGameOverSubscription;
        public bool showGameOverNoAds;
        public bool loopBootsUntilShow = true;
        public int trialPeriodLength = 3;
        public int bootsUntilShow;
        public int listOrder;
        public bool subscriptionEnabledNewIOS;
        public bool subscriptionEnabledIOS;
        public bool subscriptionEnabled;
        public bool subscriptionEnabledNewAndroid;
        public bool subscriptionEnabledAndroid;
        public int showSubscriptionButtonAfterXDays;

        public FullScreenSettings fullScreenSettings;

        #region Mappings
        /// <summary>
        /// These calls leave the type argument out, and C# infers it from each lambda's return
        /// type. The first fourteen calls use the two-argument form, and the last two pass false
        /// explicitly, as the root does.
        /// </summary>
        protected override void AddMappings()
        {
            AddMapping("productID", () => this.productID);
            AddMapping("androidProductID", () => this.androidProductID);
            AddMapping("privacyAndTermsLink", () => this.privacyAndTermsLink);
            AddMapping("showGameOverSubscription", () => this.showGameOverSubscription);
            AddMapping("showGameOverNoAds", () => this.showGameOverNoAds);
            AddMapping("loopBootsUntilShow", () => this.loopBootsUntilShow);
            AddMapping("trialPeriodLength", () => this.trialPeriodLength);
            AddMapping("bootsUntilShow", () => this.bootsUntilShow);
            AddMapping("listOrder", () => this.listOrder);
            AddMapping("subscriptionEnabledNewIOS", () => this.subscriptionEnabledNewIOS);
            AddMapping("subscriptionEnabledIOS", () => this.subscriptionEnabledIOS);
            AddMapping("subscriptionEnabledNewAndroid", () => this.subscriptionEnabledNewAndroid);
            AddMapping("subscriptionEnabledAndroid", () => this.subscriptionEnabledAndroid);
            AddMapping("subscriptionEnabled", () => this.subscriptionEnabled);
            AddMapping<int>("showSubscriptionButtonAfterXDays", () => this.showSubscriptionButtonAfterXDays, false);
            AddMapping<FullScreenSettings>("fullScreenSettings", () => this.fullScreenSettings, false);
        }
        #endregion

        /// <summary>
        /// Two boot counters, both 0 by default, each under a key equal to its field name.
        /// </summary>
        [System.Serializable]
        public class FullScreenSettings : ServerObjectBase
        {
            public int showBootFullScreenPopUpAfterXBoots;
            public int showBootFullScreenPopUpEveryYBoots;

            #region Mappings
            protected override void AddMappings()
            {
                AddMapping<int>("showBootFullScreenPopUpAfterXBoots", () => showBootFullScreenPopUpAfterXBoots, false);
                AddMapping<int>("showBootFullScreenPopUpEveryYBoots", () => showBootFullScreenPopUpEveryYBoots, false);
            }
            #endregion
        }
    }

    /// <summary>
    /// Four strings, one for each ad format named by its field, all null by default. The root
    /// registers this object under the plural key "adsPlacementProviders".
    /// </summary>
    [System.Serializable]
    public class AdsPlacementProvider : ServerObjectBase
    {
        public string interstitial;
        public string playable;
        public string reward;
        public string banner;

        #region Mappings
        protected override void AddMappings()
        {
            AddMapping<string>("interstitial", () => this.interstitial, false);
            AddMapping<string>("playable", () => this.playable, false);
            AddMapping<string>("reward", () => this.reward, false);
            AddMapping<string>("banner", () => this.banner, false);

        }
        #endregion
    }


    /// <summary>
    /// The four long values start at 0 and the flag at false. interstitialLocationSettings lets
    /// each location carry its own canShow flag and cooldown alongside the global values here.
    /// </summary>
    [System.Serializable]
    public class AdSettings : ServerObjectBase
    {
        public long interstitialGlobalCoolDown;
        public long rewardAdInterstitialCooldown;
        public long firstTimeInterstitialStartDelay;
        public long interstitialStartDelay;
        public bool noAdsGivesOneLastChanceFree;
        public InterstitialLocation[] interstitialLocationSettings;

        #region Mappings
        protected override void AddMappings()
        {
            // Note that these are in milliseconds!
            AddMapping<long>("interstitialGlobalCoolDown", () => this.interstitialGlobalCoolDown, false);
            AddMapping<long>("rewardAdInterstitialCooldown", () => this.rewardAdInterstitialCooldown, false);
            AddMapping<long>("firstTimeInterstitialStartDelay", () => this.firstTimeInterstitialStartDelay, false);
            AddMapping<long>("interstitialStartDelay", () => this.interstitialStartDelay, false);
            AddMapping<InterstitialLocation[]>("interstitialLocationSettings", () => this.interstitialLocationSettings, false);

            // Registered after the array even though it is declared before it. The key still
            // equals the field name.
            AddMapping<bool>("noAdsGivesOneLastChanceFree", () => this.noAdsGivesOneLastChanceFree, false);
            
        }
        #endregion
    }

    /// <summary>
    /// One element of AdSettings.interstitialLocationSettings. It pairs a location string with a
    /// canShow flag and a cooldown, all null, false or 0 by default.
    /// </summary>
    [System.Serializable]
    public class InterstitialLocation : ServerObjectBase
    {
        public string location;
        public bool canShow;
        public long cooldown;

        #region Mappings
        protected override void AddMappings()
        {
            AddMapping<string>("location", () => this.location, false);
            AddMapping<bool>("canShow", () => this.canShow, false);
            AddMapping<long>("cooldown", () => this.cooldown, false);
        }
        #endregion
    }

    /// <summary>
    /// startLevelNumber and finishLevelNumber both default to 0, and skipSettings starts as null.
    /// Nothing here checks that start comes at or before finish.
    /// </summary>
    [System.Serializable]
    public class OnboardingLevelSkipSettings : ServerObjectBase
    {
        public int startLevelNumber;
        public int finishLevelNumber;
        public SkipSetting[] skipSettings;

        #region Mappings
        protected override void AddMappings()
        {
            AddMapping<int>("startLevelNumber", () => startLevelNumber, false);
            AddMapping<int>("finishLevelNumber", () => finishLevelNumber, false);
            AddMapping<SkipSetting[]>("skipSettings", () => skipSettings, false);
        }
        #endregion

        /// <summary>
        /// Pairs failCount with levelsToSkip, both 0 by default.
        /// </summary>
        [System.Serializable]
        public class SkipSetting : ServerObjectBase
        {
            public int failCount;
            public int levelsToSkip;

            #region Mappings
            protected override void AddMappings()
            {
                AddMapping<int>("failCount", () => failCount, false);
                AddMapping<int>("levelsToSkip", () => levelsToSkip, false);
            }
            #endregion
        }
    }

    /// <summary>
    /// changePaletteEveryXLevels defaults to 1, which holds whenever nothing else assigns it.
    /// Nothing here rejects 0 or negative values.
    /// </summary>
    [System.Serializable]
    public class PaletteGameSettings : ServerObjectBase
    {
        public int changePaletteEveryXLevels = 1;
        
        #region Mappings
        protected override void AddMappings()
        {
            AddMapping<int>("changePaletteEveryXLevels", () => changePaletteEveryXLevels, false);
        }
        #endregion
    }
    }
}
