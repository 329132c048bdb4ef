/*
 * Keeps one mission widget, under this object or an override parent, in step with the quest
 * system. The widget is built when the quest system activates or when the handler is enabled while
 * the system is already active, and it is destroyed on disable. A swap request or the end of a
 * completion animation resets the current quest and starts the next one, either random or by a
 * saved sequential index. The old widget then plays its outro and a new widget replaces it.
 */
using System.Collections.Generic;
using Core.Analytics;
using Core.Events;
using Core.Utils;
using UnityEngine;
using Quests;

public class MissionHandler :BaseBehaviour
{
    private Quest m_currentQuest;
    private MissionWidget m_widget;
    [SerializeField] bool m_waitForOutro;
    [SerializeField] Transform m_overrideParentTransform;


    /// <summary>
    /// Subscriptions live from Awake to OnDestroy, so swaps still update m_currentQuest while the
    /// handler is disabled.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        MissionEvents.MissionCompleteAnimationDone += HandleCurrentMissionCompletedAnimationFinished;
        MissionEvents.RequestedSwapMission += HandleSwapMissions;
        QuestEvents.QuestSystemActivated += QuestSystemInitialized;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        MissionEvents.MissionCompleteAnimationDone -= HandleCurrentMissionCompletedAnimationFinished;
        MissionEvents.RequestedSwapMission -= HandleSwapMissions;
        QuestEvents.QuestSystemActivated -= QuestSystemInitialized;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Instance may create the system here, whose activation event has then built the widget.
        if (QuestSystem.Instance.Active && m_widget == null)
        {
            Init();
        }
    }

    protected override void OnDisable()
    {
        // The widget is destroyed when the handler is disabled, and OnEnable builds it again.
        if (m_widget != null)
        {
            Destroy(m_widget.gameObject);
            m_widget = null;
        }
    }

    private void QuestSystemInitialized()
    {
        Init();
    }

    void Init()
    {
        GetCurrentQuest();
        if (m_currentQuest != null)
        {
            Transform parent = m_overrideParentTransform != null ? m_overrideParentTransform : transform;
            m_widget = MissionWidget.CreateMissionWidget(m_currentQuest, parent);
        }
    }

    /// <summary>
    /// Priority: with no active and no completed quests, start one and mark it new; otherwise take
    /// the first active quest, and failing that the first completed quest.
    /// </summary>
    void GetCurrentQuest()
    {
        QuestSystem system = QuestSystem.Instance;
        Quest quest;

        if (system.GetActiveQuestCount() <= 0 && system.GetCompletedQuestCount() <= 0)
        {

            if (ShouldQuestsBeRandom())
            {
                quest = system.StartRandomQuest();
            }
            else
            {
                quest = system.StartQuestByIndex(GetCurrentMissionIndex());
            }

            if(quest != null)
            {
                quest.IsNew = true;
            }
        }
        else if(system.GetActiveQuestCount() > 0)
        {
            quest = system.GetActiveQuest(0);
        }
        else
        {
            quest = system.GetCompletedQuest(0);
        }

        m_currentQuest = quest;
    }

    public void HandleSwapMissions()
    {
        // Sent before the swap so the reported id and reward belong to the quest being replaced.
        SendSwapMissionAnalytic();
        SwapMission();
    }

    public void HandleCurrentMissionCompletedAnimationFinished()
    {
        SwapMission();
    }

    bool ShouldQuestsBeRandom()
    {
        KangaObjects.GameSettings settings = MonoSingleton<Kanga.GameSettingsManager>.Instance.GetGameSettings();
        if (settings != null && settings.questSettings != null && settings.questSettings.shouldQuestsBeRandom)
        {
            return true;
        }
        return false;
    }

    int GetCurrentMissionIndex()
    {
        return SaveDataManager.GetInt("current_quest_index", 0);
    }

    /// <summary>
    /// Wraps to zero at the queued list length. Example: 4 queued quests and index 3 gives 4, which
    /// becomes 0. With an empty list the index stays 0.
    /// </summary>
    int IncreaseCurrentMissionIndex()
    {
        int index = GetCurrentMissionIndex();
        
        index++;

        if (index >= QuestSystem.Instance.GetQueuedQuestListCount())
        {
            index = 0;
        }

        SaveDataManager.SetInt("current_quest_index", index);

        return index;
    }

    void SwapMission()
    {
        QuestSystem system = QuestSystem.Instance;
        Quest newQuest = null;

        if (ShouldQuestsBeRandom())
        {
            newQuest = system.StartRandomQuest();
            system.ResetQuest(m_currentQuest);
        }
        else
        {
            // Sequential mode resets the current quest at its index, advances the saved index,
            // then starts the quest at the new index.
            system.ResetQuest(m_currentQuest, GetCurrentMissionIndex());
            IncreaseCurrentMissionIndex();
            newQuest = system.StartQuestByIndex(GetCurrentMissionIndex());
        }

        // Starting a quest can return null. The old widget then goes and no new one is built.
        if (newQuest != null)
        {
            newQuest.IsNew = true;
        }
        m_currentQuest = newQuest;

        // A disabled handler has no widget; OnEnable builds one for the new quest.
        if (m_widget == null)
        {
            return;
        }
        
        // With m_waitForOutro the new widget is created only when the outro finishes, and m_widget
        // points at the old widget until then. Otherwise the new widget appears while the old one
        // animates out.
        if (m_waitForOutro)
        {
            m_widget.DoOutroAnimation(()=>
            {
                Transform parent = m_overrideParentTransform != null ? m_overrideParentTransform : transform;
                m_widget = newQuest != null ? MissionWidget.CreateMissionWidget(newQuest, parent) : null;
            });
        }
        else
        {
            m_widget.DoOutroAnimation();
            Transform parent = m_overrideParentTransform != null ? m_overrideParentTransform : transform;
            m_widget = newQuest != null ? MissionWidget.CreateMissionWidget(newQuest, parent) : null;
        }
    }

    void SendSwapMissionAnalytic()
    {
        string questName = m_currentQuest != null ? m_currentQuest.Id : "no quest";
        // Reports the first reward's amount, or 0 when there is no quest or it has no rewards.
        int amount = m_currentQuest != null && m_currentQuest.Rewards != null && m_currentQuest.Rewards.Length > 0 ? m_currentQuest.Rewards[0].Amount : 0;
        List<Dispatcher.Param> analyticParams = new List<Dispatcher.Param>();
        analyticParams.Add(new Dispatcher.Param("mission_id", questName));
        analyticParams.Add(new Dispatcher.Param("amount", amount));
        Dispatcher.SendEvent("mission_swap", analyticParams.ToArray());
    }
}
