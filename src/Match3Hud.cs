/*
 * Shows the match-3 level's move count, score and goal counters, updated only by Match3Events
 * handlers. When a board starts loading, the previous goal widgets are destroyed and a widget is
 * made from the prefab for each goal of the level, with an icon looked up in the board settings.
 * GoalUpdated events then find widgets by goal type and serialized id and set their counters.
 */
using System.Collections.Generic;
using ExEvent;
using MiriZa.Match3.LevelConfiguration;
using MiriZa.Match3.Scriptable;
using TMPro;
using UnityEngine;

/// <summary>
/// Ходы, очки и цели уровня матч-3 на экране
/// </summary>
public class Match3Hud : EventBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _movesText;
    [SerializeField]
    private TextMeshProUGUI _scoreText;
    [SerializeField]
    private Match3Goal _goalPrefab;
    [SerializeField]
    private Transform _goalsRoot;

    /// <summary>
    /// One widget for each goal of the current level; emptied and refilled on every
    /// BoardStartLoading.
    /// </summary>
    private readonly Dictionary<GoalInfo, Match3Goal> _goals = new Dictionary<GoalInfo, Match3Goal>();

    [ExEventHandler(typeof(Match3Events.BoardStartLoading))]
    private void OnBoardStartLoading(Match3Events.BoardStartLoading e)
    {
        // Old widgets go first, so a reloaded or next level never shows the previous level's
        // goals.
        foreach (var goal in _goals.Values)
            Destroy(goal.gameObject);
        _goals.Clear();

        foreach (var info in e.Board.Level.LevelGoals)
        {
            var goal = Instantiate(_goalPrefab, _goalsRoot);
            goal.Setup(GetIcon(e.Board.Settings, info), info);
            _goals.Add(info, goal);
        }
    }

    [ExEventHandler(typeof(Match3Events.GoalUpdated))]
    private void OnGoalUpdated(Match3Events.GoalUpdated e)
    {
        foreach (var goal in _goals)
        {
            // Matched on Type and SerializedId rather than on the dictionary key, so the event
            // need not carry the same GoalInfo object; every goal with that pair gets the count.
            if (goal.Key.Type == e.Type && goal.Key.SerializedId == e.SerializedId)
                goal.Value.UpdateCounter(e.Count);
        }
    }

    [ExEventHandler(typeof(Match3Events.MovesCountChanged))]
    private void OnMovesCountChanged(Match3Events.MovesCountChanged e)
    {
        _movesText.text = e.MovesCount.ToString();
    }

    [ExEventHandler(typeof(Match3Events.ScoreChanged))]
    private void OnScoreChanged(Match3Events.ScoreChanged e)
    {
        _scoreText.text = e.Score.ToString();
    }

    private static Sprite GetIcon(BoardSettingsItem settings, GoalInfo info)
    {
        // The icon comes from the settings asset entry with the goal's id; a Score goal falls to
        // default and gets no icon.
        switch (info.Type)
        {
            case GoalType.Gem:
                return settings.GetGemById(info.SerializedId).Sprite;
            case GoalType.CellEffect:
                return settings.GetCellEffectById(info.SerializedId).Sprite;
            case GoalType.Negative:
                return settings.GetNegativeById(info.SerializedId).Icon;
            default:
                return null;
        }
    }
}
