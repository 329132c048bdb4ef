namespace Quests
{
    /// <summary>
    /// An objective met when its value reaches a target, e.g. 7 of 10. An accumulative one adds up
    /// progress over several plays.
    /// </summary>
    public class ObjectiveTargetValue
    {
        internal ObjectiveTargetValue(int targetValue, bool isAccumulative, int accumulateValue)
        {
            TargetValue = targetValue;
            IsAccumulative = isAccumulative;
            AccumulateValue = accumulateValue;
        }

        public bool IsAccumulative { get; private set; }

        public int AccumulateValue { get; private set; }

        public int TargetValue { get; private set; }

        internal bool IsComplete
        {
            get { return AccumulateValue >= TargetValue; }
        }
    }
}
