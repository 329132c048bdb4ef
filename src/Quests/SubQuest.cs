namespace Quests
{
    /// <summary>
    /// One step of a quest, holding its objective; it is complete when the objective is met.
    /// </summary>
    public class SubQuest
    {
        private readonly ObjectiveTargetValue m_objective;

        internal SubQuest(ObjectiveTargetValue objective)
        {
            m_objective = objective;
        }

        /// <summary>
        /// The objective when it is of that type, else null.
        /// </summary>
        public T GetFirstObjectiveOfType<T>() where T : class
        {
            return m_objective as T;
        }

        internal bool IsComplete
        {
            get { return m_objective.IsComplete; }
        }
    }
}
