using System.Collections;
using System.Collections.Generic;
using Core.Utils;
using UnityEngine;

namespace Quests
{
    /// <summary>
    /// Hands out the quests of the data file Resources/Quests.json. Quests not yet started wait in a
    /// queued list in file order; a started quest leaves it and is active until its objective is
    /// met, then completed; a reset puts it back in the queue. The queue, the active and completed
    /// quests and their progress are kept in save data.
    /// </summary>
    public class QuestSystem : MonoSingleton<QuestSystem>
    {
        private const string QUESTS_RESOURCE = "Quests";
        private const string KEY_STATE = "quest_system_state";

        private static readonly System.Random s_random = new System.Random();

        /// <summary>
        /// The data file's entries, in file order: id, name, reward, target and accumulative.
        /// </summary>
        private List<Hashtable> m_definitions = new List<Hashtable>();
        private List<string> m_queue = new List<string>();
        private List<Quest> m_activeQuests = new List<Quest>();
        private List<Quest> m_completedQuests = new List<Quest>();

        /// <summary>
        /// True once the quests and the saved state are loaded.
        /// </summary>
        public bool Active { get; private set; }

        protected override void Init()
        {
            Hashtable data = (Hashtable)JSON.JsonDecode(Resources.Load<TextAsset>(QUESTS_RESOURCE).text);
            foreach (Hashtable definition in (IList)data["quests"])
            {
                m_definitions.Add(definition);
            }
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
            return m_activeQuests[index];
        }

        public Quest GetCompletedQuest(int index)
        {
            return m_completedQuests[index];
        }

        /// <summary>
        /// Drops the quest and its progress and puts it back in the queued list at that index, or at
        /// the end when the index is -1 or outside the list. A quest already queued stays where it is.
        /// </summary>
        public void ResetQuest(Quest quest, int index = -1)
        {
            m_activeQuests.RemoveAll(q => q.Id == quest.Id);
            m_completedQuests.RemoveAll(q => q.Id == quest.Id);

            if (!m_queue.Contains(quest.Id))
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
            Quest quest = CreateQuest(GetDefinition(m_queue[queueIndex]), 0);
            m_queue.RemoveAt(queueIndex);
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

        private static Quest CreateQuest(Hashtable definition, int progress)
        {
            ObjectiveTargetValue objective = new ObjectiveTargetValue((int)definition["target"], (bool)definition["accumulative"], progress);
            return new Quest((string)definition["id"], (string)definition["name"], new[] { new Reward((int)definition["reward"]) }, new[] { new SubQuest(objective) });
        }

        private Hashtable GetDefinition(string id)
        {
            return m_definitions.Find(definition => (string)definition["id"] == id);
        }

        #region Saving

        /// <summary>
        /// Reads the saved queue and quests; ids the data file no longer has are dropped and quests it
        /// has gained join the end of the queue.
        /// </summary>
        private void LoadState()
        {
            Hashtable state = (Hashtable)JSON.JsonDecode(SaveDataManager.GetString(KEY_STATE, "{}"));

            foreach (string id in state["queue"] as IList ?? new ArrayList())
            {
                if (GetDefinition(id) != null)
                {
                    m_queue.Add(id);
                }
            }
            LoadStartedQuests(state["active"] as IList);
            LoadStartedQuests(state["completed"] as IList);

            foreach (Hashtable definition in m_definitions)
            {
                string id = (string)definition["id"];
                if (!m_queue.Contains(id) && !m_activeQuests.Exists(q => q.Id == id) && !m_completedQuests.Exists(q => q.Id == id))
                {
                    m_queue.Add(id);
                }
            }
        }

        private void LoadStartedQuests(IList entries)
        {
            foreach (Hashtable entry in entries ?? new ArrayList())
            {
                Hashtable definition = GetDefinition((string)entry["id"]);
                if (definition != null)
                {
                    AddStartedQuest(CreateQuest(definition, System.Convert.ToInt32(entry["progress"])));
                }
            }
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
                entry["progress"] = quest.GetSubQuest(0).GetFirstObjectiveOfType<ObjectiveTargetValue>().AccumulateValue;
                list.Add(entry);
            }
            return list;
        }

        #endregion
    }
}
