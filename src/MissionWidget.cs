/*
 * Shows one quest as a UI widget loaded from a Resources prefab, with its name, optional progress
 * and first reward amount. On Init a completed quest plays its complete animation and sends the
 * reward and analytics events, and a new quest plays its intro once. The swap button raises a swap
 * request. The outro animation runs an optional callback and then destroys the widget.
 */
using System.Collections.Generic;
using Core.Ads;
using Core.Analytics;
using Core.Localisation;
using Core.Utils;
using Quests;
using UI;
using UnityEngine;
using UnityEngine.UI;
using System;

public class MissionWidget : BaseBehaviour
{
    private const string REWARD_FOR_SWAP_MISSION = "swap_mission";
    private const string MISSION_WIDGET_PREFAB = "Prefabs/Widgets/MissionWidget";
    private const string ANIM_INTRO = "Intro";
    private const string ANIM_OUTRO = "Outro";
    private const string ANIM_COMPLETE = "Complete";

    private Quest m_quest;
    private UIAnimator m_uiAnimator;
    [SerializeField] Text m_descText;
    [SerializeField] Text m_progressText;
    [SerializeField] Text m_rewardText;

    /// <summary>
    /// Instantiates the prefab under parent and initialises it before announcing creation, so
    /// listeners see a filled widget.
    /// </summary>
    public static MissionWidget CreateMissionWidget(Quest quest, Transform parent)
    {
        GameObject prefabGO = Resources.Load(MISSION_WIDGET_PREFAB) as GameObject;
        GameObject widgetGO = GameObject.Instantiate(prefabGO, parent);
        MissionWidget widget = widgetGO.GetComponent<MissionWidget>();
        widget.Init(quest);

        UIEvents.SendMissionWidgetCreatedEvent();

        return widget;
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // If the widget is disabled while the complete animation is current, the completion event
        // is raised here so listeners still receive it.
        if (m_uiAnimator.GetCurrentAnim() == ANIM_COMPLETE)
        {
            CompleteFinished();
        }
    }

    void SendMissionCompleteAnalytic()
    {
        string questId = m_quest != null ? m_quest.Id : "no quest";
        string questName = m_quest != null ? m_quest.Name : "no quest";
        int amount = m_quest != null && m_quest.Rewards != null && m_quest.Rewards.Length > 0 ? m_quest.Rewards[0].Amount : 0;
        List<Dispatcher.Param> analyticParams = new List<Dispatcher.Param>();
        analyticParams.Add(new Dispatcher.Param("mission_id", questId));
        analyticParams.Add(new Dispatcher.Param("name", questName));
        analyticParams.Add(new Dispatcher.Param("amount", amount));
        analyticParams.Add(new Dispatcher.Param("reward_type", "coin"));
        Dispatcher.SendEvent("mission_complete", analyticParams.ToArray());
    }

    /// <summary>
    /// Expects a non-null quest with at least one sub-quest. m_uiAnimator is fetched before any
    /// animation plays, and a quest that is both complete and new plays both animations.
    /// </summary>
    public void Init(Quest quest)
    {
        m_quest = quest;
        m_descText.text = m_quest.Name;
        m_uiAnimator = GetComponent<UIAnimator>();        

        if (m_quest.IsComplete)
        {
            DoCompleteAnimation();
            int reward = m_quest.Rewards != null && m_quest.Rewards.Length > 0 ? m_quest.Rewards[0].Amount : 0;
            SendMissionCompleteAnalytic();
            MissionEvents.SendMissionRewardedEvent(reward);
        }

        if (m_quest.IsNew)
        {
            DoIntroAnimation();
            // Clearing the flag makes the intro play only the first time a widget is built for
            // this quest.
            m_quest.IsNew = false;
        }

        SubQuest subQuest = m_quest.GetSubQuest(0);
        ObjectiveTargetValue targetValueObjective = subQuest.GetFirstObjectiveOfType<ObjectiveTargetValue>();
        // Accumulative progress shows as "3/10": in its own text when present, otherwise appended
        // to the name, as in "Name (3/10)". Without it the progress text is emptied and hidden.
        if (targetValueObjective != null && targetValueObjective.IsAccumulative)
        {
            if (m_progressText != null)
            {
                m_progressText.text = targetValueObjective.AccumulateValue + "/" + targetValueObjective.TargetValue;
            }
            else
            {
                m_descText.text += " (" + targetValueObjective.AccumulateValue + "/" + targetValueObjective.TargetValue +")";
            }
        }
        else if(m_progressText != null)
        {
            m_progressText.text = string.Empty;
            m_progressText.gameObject.SetActive(false);
        }


        Reward[] rewards = quest.Rewards;

        if(rewards != null && rewards.Length >0)
        {
            m_rewardText.text = rewards[0].Amount.ToString();
        }
        else
        {
            m_rewardText.text = string.Empty;
        }
       
        Debug.Log(m_descText.text +"xxz ");

    }

    public void PressedSwapButton()
    {

        // Passes a finished result straight to the callback, so each press raises a swap request.
        SwapMissionVideoCallback(AdsManager.VideoResult.Finished);
    }

    void SwapMissionVideoCallback(AdsManager.VideoResult result)
    {
        if (result != AdsManager.VideoResult.Finished)
        {
            return;
        }

        MissionEvents.SendSwapMissionRequestEvent();
    }

    void DoIntroAnimation()
    {
        m_uiAnimator.PlayAnimation(ANIM_INTRO, null, 0.0f, false);
    }

    /// <summary>
    /// The caller's callback runs before OutroFinished destroys this widget, so MissionHandler
    /// builds the replacement first.
    /// </summary>
    public void DoOutroAnimation(Action callback = null)
    {
        m_uiAnimator.PlayAnimation(ANIM_OUTRO, () => 
        {
                if (callback != null) { callback(); };
                OutroFinished();
            }, 0.0f, false);
    }

    void DoCompleteAnimation()
    {
        m_uiAnimator.PlayAnimation(ANIM_COMPLETE, () =>
            {
                CompleteFinished();
            }, 0.0f, false);
    }

    void CompleteFinished()
    {
        MissionEvents.SendMissionCompleteAnimationDoneEvent();
    }

    void OutroFinished()
    {
        GameObject.Destroy(gameObject);
    }
}
