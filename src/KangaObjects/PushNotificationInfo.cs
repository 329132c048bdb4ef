using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// One push notification entry of the game settings (GameSettings.pushNotificationInfos); the
    /// game reads no field of it yet, so it maps none.
    /// </summary>
    [System.Serializable]
    public class PushNotificationInfo : ServerObjectBase
    {
    }
}
