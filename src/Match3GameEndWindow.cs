/*
 * Shows the end-of-match window when a GameEnd event arrives, switching between the win and lose
 * visuals and keeping the event's board for a restart.
 */
using UnityEngine;

public class Match3GameEndWindow : BaseWindow
{
    [SerializeField]
    private GameObject _winObject;
    [SerializeField]
    private GameObject _looseObject;

    private MiriZa.Match3.IBoard _lastBoard;

    public Match3GameEndWindow()
    {
    }

    public void OnRestartLevelClick()
    {
        CloseWindow();

        // Before any GameEnd event arrives the board is null, so restarting at that point only
        // closes the window.
        if (_lastBoard != null)
        {
            _lastBoard.Reset();
        }
    }

    void Show()
    {
        ShowWindow();
    }

    [ExEvent.ExEventHandler(typeof(ExEvent.Match3Events.GameEnd))]
    void OnGameEnd(ExEvent.Match3Events.GameEnd e)
    {
        _winObject.SetActive(e.IsWin);
        _looseObject.SetActive(!e.IsWin);
        _lastBoard = e.Board;
        Show();
    }
}
