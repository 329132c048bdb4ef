namespace Quests
{
    /// <summary>
    /// A started quest: its id and name, its rewards and its sub-quests. It is complete when every
    /// sub-quest is.
    /// </summary>
    public class Quest
    {
        private readonly SubQuest[] m_subQuests;

        internal Quest(string id, string name, Reward[] rewards, SubQuest[] subQuests)
        {
            Id = id;
            Name = name;
            Rewards = rewards;
            m_subQuests = subQuests ?? new SubQuest[0];
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Set when the quest is handed out so its widget plays the intro; not kept in save data.
        /// </summary>
        public bool IsNew { get; set; }

        public bool IsComplete
        {
            get
            {
                if (m_subQuests.Length == 0)
                {
                    return false;
                }

                foreach (SubQuest subQuest in m_subQuests)
                {
                    if (!subQuest.IsComplete)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public Reward[] Rewards { get; private set; }

        /// <summary>
        /// The sub-quest at that index, or null when there is none.
        /// </summary>
        public SubQuest GetSubQuest(int index)
        {
            if (index < 0 || index >= m_subQuests.Length)
            {
                return null;
            }
            return m_subQuests[index];
        }
    }
}
