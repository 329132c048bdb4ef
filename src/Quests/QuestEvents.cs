namespace Quests
{
    /// <summary>
    /// Static events of the quest system. Subscribers must remove themselves, or they outlive their
    /// objects.
    /// </summary>
    public static class QuestEvents
    {
        public delegate void QuestEvent();

        public static event QuestEvent QuestSystemActivated;

        public static void SendQuestSystemActivated()
        {
            if (QuestSystemActivated != null)
            {
                QuestSystemActivated();
            }
        }
    }
}
