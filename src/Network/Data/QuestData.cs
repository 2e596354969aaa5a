/*
 * Describes a quest's type, target and progress, and a message pairing an old and a new quest with
 * a reward and a palace.
 */
using LastHero.Network.Data;

namespace Network.Data
{
    public class QuestData
    {
        public int questId;
        
        public QuestProviderType provider;
        
        public QuestType questType;

        public string subType;

        public int targetAmount;

        public int progress;

        public System.DateTime startTime;

        public CurrencyAmount[] reward;

        /// <summary>
        /// Ready once progress reaches the target, so 5 of 5 counts, and a target of 0 is ready at
        /// once.
        /// </summary>
        public bool CanCollectReward()
        {
            return progress >= targetAmount;
        }
    }
    
    public class QuestCompletedData
    {
        public QuestData oldQuest;
        public QuestData newQuest;
        public CurrencyAmount[] reward;
        public PalaceData palace;
    }
}
