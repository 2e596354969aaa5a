/*
 * Serializable level goal holding a goal type, an id and a target count.
 */
using System;

namespace MiriZa.Match3.LevelConfiguration
{
    [Serializable]
    public class GoalInfo
    {
        public GoalType Type;
        public int SerializedId;
        public int Count;
    }
}
