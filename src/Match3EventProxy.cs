/*
 * Relays board events from the IBoard on the same GameObject, plus its goal updates, to the
 * matching global Match3Events channels. Listeners can then react without holding a board
 * reference. Events whose signatures already match are bound straight to Call. The others are
 * wrapped in lambdas.
 */
using ExEvent;
using MiriZa.Match3;
using UnityEngine;

[RequireComponent(typeof(IBoard))]
public class Match3EventProxy : MonoBehaviour
{
    private IBoard _board;

    void Awake()
    {
        _board = GetComponent<IBoard>();
        // These lambdas prepend _board, which the board's own event does not pass.
        _board.OnGameStartLoading += () =>
        {
            Match3Events.BoardStartLoading.Call(_board);
        };
        _board.OnBoardBuildFinish += Match3Events.BoardBuildFinish.Call;
        _board.OnGameEnd += (win, stars, score) =>
        {
            Match3Events.GameEnd.Call(_board, win, stars, score);
        };
        _board.OnGameEndAnimationStart += Match3Events.GameFinishStarted.Call;
        _board.OnGameEndAnimationEnd += Match3Events.GameFinishEnded.Call;
        _board.OnMovesCountChanged += Match3Events.MovesCountChanged.Call;
        _board.OnNoMoreCombinations += () =>
        {
            Match3Events.NoMoreCombinations.Call(_board);
        };
        _board.OnScoreChanged += Match3Events.ScoreChanged.Call;
        _board.Goals.OnGoalUpdated += Match3Events.GoalUpdated.Call;
    }

    void OnDestroy()
    {
    }
}
