using System.Collections;
using System.Collections.Generic;
using Core.Utils;
using UnityEngine;

namespace Quests
{
    /// <summary>
    /// Hands out the quests of the data file Resources/Quests.json. Quests not yet started wait in a
    /// queued list in file order; a started quest leaves it and is active until its objectives are
    /// met, then completed; a reset puts it back in the queue. The queue, the active and completed
    /// quests and their progress are kept in save data.
    /// </summary>
    public class QuestSystem : MonoSingleton<QuestSystem>
    {
        private const string QUESTS_RESOURCE = "Quests";
        private const string KEY_STATE = "quest_system_state";

        /// <summary>
        /// One entry of the data file: one sub-quest with one target-value objective and one reward.
        /// </summary>
        private class QuestDefinition
        {
            public string id;
            public string name;
            public int reward;
            public int target;
            public bool accumulative;
        }

        private static readonly System.Random s_random = new System.Random();

        private List<QuestDefinition> m_definitions = new List<QuestDefinition>();
        private List<string> m_queue = new List<string>();
        private List<Quest> m_activeQuests = new List<Quest>();
        private List<Quest> m_completedQuests = new List<Quest>();

        /// <summary>
        /// True once the quests and the saved state are loaded.
        /// </summary>
        public bool Active { get; private set; }

        protected override void Init()
        {
            LoadDefinitions();
            LoadState();

            Active = true;
            QuestEvents.SendQuestSystemActivated();
        }

        public int GetActiveQuestCount()
        {
            return m_activeQuests.Count;
        }

        public int GetCompletedQuestCount()
        {
            return m_completedQuests.Count;
        }

        public int GetQueuedQuestListCount()
        {
            return m_queue.Count;
        }

        /// <summary>
        /// Starts a quest picked at random from the queued list; null when the queue is empty.
        /// </summary>
        public Quest StartRandomQuest()
        {
            if (m_queue.Count == 0)
            {
                return null;
            }
            return StartQueuedQuest(s_random.Next(m_queue.Count));
        }

        /// <summary>
        /// Starts the quest at that index of the queued list; null when the index is outside it.
        /// </summary>
        public Quest StartQuestByIndex(int index)
        {
            if (index < 0 || index >= m_queue.Count)
            {
                return null;
            }
            return StartQueuedQuest(index);
        }

        public Quest GetActiveQuest(int index)
        {
            return index >= 0 && index < m_activeQuests.Count ? m_activeQuests[index] : null;
        }

        public Quest GetCompletedQuest(int index)
        {
            return index >= 0 && index < m_completedQuests.Count ? m_completedQuests[index] : null;
        }

        /// <summary>
        /// Drops the quest and its progress and puts it back in the queued list at that index, or at
        /// the end when the index is -1 or outside the list.
        /// </summary>
        public void ResetQuest(Quest quest, int index = -1)
        {
            if (quest == null)
            {
                return;
            }

            m_activeQuests.RemoveAll(q => q.Id == quest.Id);
            m_completedQuests.RemoveAll(q => q.Id == quest.Id);

            if (GetDefinition(quest.Id) != null && !m_queue.Contains(quest.Id))
            {
                if (index >= 0 && index <= m_queue.Count)
                {
                    m_queue.Insert(index, quest.Id);
                }
                else
                {
                    m_queue.Add(quest.Id);
                }
            }

            SaveState();
        }

        private Quest StartQueuedQuest(int queueIndex)
        {
            QuestDefinition definition = GetDefinition(m_queue[queueIndex]);
            m_queue.RemoveAt(queueIndex);

            Quest quest = CreateQuest(definition, 0);
            AddStartedQuest(quest);
            SaveState();

            return quest;
        }

        private void AddStartedQuest(Quest quest)
        {
            if (quest.IsComplete)
            {
                m_completedQuests.Add(quest);
            }
            else
            {
                m_activeQuests.Add(quest);
            }
        }

        private static Quest CreateQuest(QuestDefinition definition, int progress)
        {
            List<ObjectiveTargetValue> objectives = new List<ObjectiveTargetValue>();
            objectives.Add(new ObjectiveTargetValue(definition.target, definition.accumulative, progress));

            Reward[] rewards = new Reward[] { new Reward(definition.reward) };
            SubQuest[] subQuests = new SubQuest[] { new SubQuest(objectives) };

            return new Quest(definition.id, definition.name, rewards, subQuests);
        }

        private QuestDefinition GetDefinition(string id)
        {
            return m_definitions.Find(d => d.id == id);
        }

        #region Loading and saving

        private void LoadDefinitions()
        {
            m_definitions.Clear();

            TextAsset asset = Resources.Load<TextAsset>(QUESTS_RESOURCE);
            if (asset == null)
            {
                Debug.LogWarning("QuestSystem: no quest data at Resources/" + QUESTS_RESOURCE);
                return;
            }

            Hashtable root = JSON.JsonDecode(asset.text) as Hashtable;
            IList entries = root != null ? root["quests"] as IList : null;
            if (entries == null)
            {
                Debug.LogWarning("QuestSystem: the quest data holds no quest list");
                return;
            }

            foreach (object entry in entries)
            {
                Hashtable table = entry as Hashtable;
                if (table == null || !(table["id"] is string))
                {
                    continue;
                }

                QuestDefinition definition = new QuestDefinition();
                definition.id = (string)table["id"];
                definition.name = table["name"] as string ?? definition.id;
                definition.reward = ToInt(table["reward"]);
                definition.target = ToInt(table["target"]);
                definition.accumulative = table["accumulative"] is bool accumulative && accumulative;
                m_definitions.Add(definition);
            }
        }

        /// <summary>
        /// Reads the saved queue and quests; ids the data file no longer has are dropped and quests it
        /// has gained join the end of the queue.
        /// </summary>
        private void LoadState()
        {
            m_queue.Clear();
            m_activeQuests.Clear();
            m_completedQuests.Clear();

            string saved = SaveDataManager.GetString(KEY_STATE, null);
            Hashtable state = string.IsNullOrEmpty(saved) ? null : JSON.JsonDecode(saved) as Hashtable;

            if (state != null)
            {
                IList queue = state["queue"] as IList;
                if (queue != null)
                {
                    foreach (object id in queue)
                    {
                        string questId = id as string;
                        if (GetDefinition(questId) != null && !IsKnown(questId))
                        {
                            m_queue.Add(questId);
                        }
                    }
                }

                LoadStartedQuests(state["active"] as IList);
                LoadStartedQuests(state["completed"] as IList);
            }

            foreach (QuestDefinition definition in m_definitions)
            {
                if (!IsKnown(definition.id))
                {
                    m_queue.Add(definition.id);
                }
            }
        }

        private void LoadStartedQuests(IList entries)
        {
            if (entries == null)
            {
                return;
            }

            foreach (object entry in entries)
            {
                Hashtable table = entry as Hashtable;
                string id = table != null ? table["id"] as string : null;
                QuestDefinition definition = GetDefinition(id);
                if (definition != null && !IsKnown(id))
                {
                    AddStartedQuest(CreateQuest(definition, ToInt(table["progress"])));
                }
            }
        }

        private bool IsKnown(string id)
        {
            return m_queue.Contains(id)
                || m_activeQuests.Exists(q => q.Id == id)
                || m_completedQuests.Exists(q => q.Id == id);
        }

        private void SaveState()
        {
            Hashtable state = new Hashtable();
            state["queue"] = new ArrayList(m_queue);
            state["active"] = SaveQuests(m_activeQuests);
            state["completed"] = SaveQuests(m_completedQuests);

            SaveDataManager.SetString(KEY_STATE, JSON.JsonEncode(state));
        }

        private static ArrayList SaveQuests(List<Quest> quests)
        {
            ArrayList list = new ArrayList();
            foreach (Quest quest in quests)
            {
                Hashtable entry = new Hashtable();
                entry["id"] = quest.Id;
                entry["progress"] = GetProgress(quest);
                list.Add(entry);
            }
            return list;
        }

        private static int GetProgress(Quest quest)
        {
            SubQuest subQuest = quest.GetSubQuest(0);
            ObjectiveTargetValue objective = subQuest != null ? subQuest.GetFirstObjectiveOfType<ObjectiveTargetValue>() : null;
            return objective != null ? objective.AccumulateValue : 0;
        }

        private static int ToInt(object value)
        {
            if (value == null || value is string || value is bool)
            {
                return 0;
            }
            return System.Convert.ToInt32(value);
        }

        #endregion
    }
}
