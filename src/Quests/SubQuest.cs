using System.Collections.Generic;

namespace Quests
{
    /// <summary>
    /// One step of a quest, holding its objectives; it is complete when every objective is met.
    /// </summary>
    public class SubQuest
    {
        private readonly List<ObjectiveTargetValue> m_objectives;

        internal SubQuest(List<ObjectiveTargetValue> objectives)
        {
            m_objectives = objectives ?? new List<ObjectiveTargetValue>();
        }

        /// <summary>
        /// The first objective of that type, or null when the sub-quest has none.
        /// </summary>
        public T GetFirstObjectiveOfType<T>() where T : class
        {
            foreach (ObjectiveTargetValue objective in m_objectives)
            {
                if (objective is T match)
                {
                    return match;
                }
            }
            return null;
        }

        internal bool IsComplete
        {
            get
            {
                foreach (ObjectiveTargetValue objective in m_objectives)
                {
                    if (!objective.IsComplete)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
