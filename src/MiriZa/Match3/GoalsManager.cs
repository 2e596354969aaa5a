/*
 * Tracks how much of each level goal remains, keyed by goal type and then serialized id, and
 * counts it down as gems, cell effects, negative overlays and score are reported. Every change is
 * passed to OnGoalUpdated. LoadGoals replaces all goals, and GoalsFinished reports whether every
 * count has reached zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiriZa.Match3
{
    public class GoalsManager
    {
        public delegate void GoalUpdated(LevelConfiguration.GoalType type, int serializedId, int count);
        public GoalUpdated OnGoalUpdated;


        private Dictionary<LevelConfiguration.GoalType, Dictionary<int, int>> _goals =
            new Dictionary<LevelConfiguration.GoalType, Dictionary<int, int>>();


        /// <summary>
        /// Clearing first keeps goals from an earlier level from surviving.
        /// </summary>
        public void LoadGoals(List<LevelConfiguration.GoalInfo> list)
        {
            Clear();
            foreach (LevelConfiguration.GoalInfo item in list)
            {
                var dict = _goals.GetOrUpdate(item.Type, () => new Dictionary<int, int>());
                dict.Add(item.SerializedId, item.Count);
            }
        }

        public void DoCountGem(Scriptable.GemItem item, int count = 1)
        {
            DoCount(LevelConfiguration.GoalType.Gem, item.Id, count);
        }

        public void DoCountCell(Scriptable.CellEffectItem effectItem, int count)
        {
            DoCount(LevelConfiguration.GoalType.CellEffect, effectItem.Id, count);
        }

        public void DoCountNegative(Scriptable.NegativeEffectItem negativeItem, int count)
        {
            DoCount(LevelConfiguration.GoalType.Negative, negativeItem.Id, count);
        }

        public void DoCountScore(int score)
        {
            // Score goals always use id 0.
            DoCount(LevelConfiguration.GoalType.Score, 0, score);
        }

        /// <summary>
        /// Events not tracked as goals are ignored. The count floors at 0, so 3 remaining minus 5
        /// gives 0, and listeners are still notified when it was already 0.
        /// </summary>
        private void DoCount(LevelConfiguration.GoalType type, int serializedId, int count)
        {
            Dictionary<int, int> dict = _goals.GetOrDefault(type, null);
            if (dict == null || !dict.ContainsKey(serializedId))
                return;
            dict[serializedId] = Mathf.Max(0, dict[serializedId] - count);

            if (OnGoalUpdated != null)
                OnGoalUpdated.Invoke(type, serializedId, dict[serializedId]);
        }

        /// <summary>
        /// True when no goals are loaded, since the loops then never run.
        /// </summary>
        public bool GoalsFinished()
        {
            foreach (var dict in _goals.Values)
            {
                foreach (int val in dict.Values)
                {
                    if (val > 0)
                        return false;
                }
            }
            return true;
        }

        public void Clear()
        {
            _goals.Clear();
        }
    }
}
