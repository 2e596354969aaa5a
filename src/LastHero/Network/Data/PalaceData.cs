/*
 * Holds a player's palace stats and derives level-up readiness and the next level number from
 * them.
 */
namespace LastHero.Network.Data
{
    public class PalaceData
    {
        public string accountId;
        public string name;
        public int level;
        public long exp;
        public long expToTheNextLevel;

        public int workers;

        public int storage;

        public float mood;

        public float priceMoodMultiplier;

        /// <summary>
        /// True once exp reaches the threshold, so exp 100 with expToTheNextLevel 100 already
        /// counts.
        /// </summary>
        public bool CanLevelUp => exp >= expToTheNextLevel;

        public int NextLevel => level + 1;

        /// <summary>
        /// Builds a new default palace on each access; expToTheNextLevel 1 keeps CanLevelUp false
        /// at exp 0.
        /// </summary>
        public static PalaceData Empty
        {
            get
            {
                return new PalaceData
                {
                    accountId = string.Empty,
                    name = string.Empty,
                    exp = 0,
                    expToTheNextLevel = 1,
                    level = 1,
                    workers = 1,
                    storage = 1,
                    mood = 0.5f,
                    priceMoodMultiplier = 1.0f
                };
            }
        }
    }
}
