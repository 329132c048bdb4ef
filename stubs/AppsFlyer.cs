// Stand-in for the AppsFlyer SDK: keeps and prints the tracking settings.
using UnityEngine;

public class AppsFlyer
{
    public static bool TrackingDisabled { get; private set; }
    public static bool TrackingStopped { get; private set; }

    public static void setDeviceTrackingDisabled(bool state)
    {
        TrackingDisabled = state;
        Debug.Log("AppsFlyer: device tracking disabled " + state);
    }

    public static void stopTracking(bool isTrackingStopped)
    {
        TrackingStopped = isTrackingStopped;
        Debug.Log("AppsFlyer: tracking stopped " + isTrackingStopped);
    }
}
