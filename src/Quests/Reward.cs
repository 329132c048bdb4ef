namespace Quests
{
    /// <summary>
    /// What a quest gives when it is complete: an amount of the game's coin.
    /// </summary>
    public class Reward
    {
        internal Reward(int amount)
        {
            Amount = amount;
        }

        public int Amount { get; private set; }
    }
}
