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
            m_subQuests = subQuests;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Set when the quest is handed out so its widget plays the intro; not kept in save data.
        /// </summary>
        public bool IsNew { get; set; }

        public bool IsComplete
        {
            get { return System.Array.TrueForAll(m_subQuests, subQuest => subQuest.IsComplete); }
        }

        public Reward[] Rewards { get; private set; }

        public SubQuest GetSubQuest(int index)
        {
            return m_subQuests[index];
        }
    }
}
