/*
 * Static events for mission flow. Each Send method raises its event only when there are
 * subscribers, so senders need no null check. MissionWidget raises these events, and
 * MissionHandler listens for swap requests and completion animations.
 */
using UnityEngine;

public class MissionEvents
{
    public delegate void MissionEvent();

    public static event MissionEvent MissionCompleteAnimationDone;

    public static void SendMissionCompleteAnimationDoneEvent()
    {
        if (MissionCompleteAnimationDone != null)
        {
            MissionCompleteAnimationDone();
        }
    }

    public static event MissionEvent RequestedSwapMission;

    public static void SendSwapMissionRequestEvent()
    {
        if (RequestedSwapMission != null)
        {
            RequestedSwapMission();
        }
    }


    /// <summary>
    /// Carries a reward amount; MissionWidget sends the first reward's amount, or 0.
    /// </summary>
    public delegate void MissionIntEvent(int amount);

    public static event MissionIntEvent MissionRewarded;

    public static void SendMissionRewardedEvent(int reward)
    {
        if (MissionRewarded != null)
        {
            MissionRewarded(reward);
        }
    }
}
