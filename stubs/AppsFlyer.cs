// Stand-in for the AppsFlyer SDK: keeps and prints what the game told it about tracking.
using UnityEngine;

/// <summary>
/// The legacy AppsFlyer plugin's static API, as far as the game uses it.
/// </summary>
public class AppsFlyer
{
    private static bool s_trackingDisabled;
    private static bool s_trackingStopped;

    public static bool TrackingDisabled
    {
        get { return s_trackingDisabled; }
    }

    public static bool TrackingStopped
    {
        get { return s_trackingStopped; }
    }

    public static void setDeviceTrackingDisabled(bool state)
    {
        s_trackingDisabled = state;
        Debug.Log("AppsFlyer: device tracking disabled " + state);
    }

    public static void stopTracking(bool isTrackingStopped)
    {
        s_trackingStopped = isTrackingStopped;
        Debug.Log("AppsFlyer: tracking stopped " + isTrackingStopped);
    }
}
