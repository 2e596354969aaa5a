using MiriZa.Match3;
using MiriZa.Match3.Scriptable;
using TMPro;
using UnityEngine;

namespace LastHero.Start
{
    // Scene "Match3Scene" as the host builds it: its manager (which starts a level on the board), the board with its
    // solver, input and event proxy, the effects pooler, the board camera, the moves, score and goals, and the end-of-game window.
    public static class Match3Scene
    {
        public static void Build()
        {
            var manager = Kit.Obj("Match3SceneManager", null, typeof(Match3SceneManager)).GetComponent<Match3SceneManager>();
            Kit.Obj("Match3Pooler", null, typeof(Match3Pooler));
            var camera = Kit.Obj("BoardCamera", null, typeof(Camera));
            camera.tag = "BoardCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            camera.GetComponent<Camera>().orthographicSize = 8f;

            var board = Kit.Obj("Board", null, typeof(GameBoard), typeof(GameBoardSolver), typeof(Match3EventProxy), typeof(GestureReceiver))
                .GetComponent<GameBoard>();
            board.Settings = Content.Get<BoardSettingsItem>("BoardSettings");
            board.CellsRoot = Kit.Obj("Cells", board.transform);
            board.GemsRoot = Kit.Obj("Gems", board.transform);
            manager.Set("_board", board);
            manager.Set("_boardSprite", Kit.Add<SpriteRenderer>(board.transform, "BoardSprite"));

            Hud();
            EndWindow(Kit.Canvas("UI"), manager);
            CommonWindows.Build();
        }

        // Moves left, score and a counter for each of the level's goals, on their own canvas under the windows.
        static void Hud()
        {
            var hud = Kit.Obj("Match3Hud", Kit.Canvas("HudCanvas"), typeof(Match3Hud)).GetComponent<Match3Hud>();
            hud.Set("_movesText", Kit.Add<TextMeshProUGUI>(hud.transform, "Moves"))
                .Set("_scoreText", Kit.Add<TextMeshProUGUI>(hud.transform, "Score"))
                .Set("_goalPrefab", Prefabs.Get<Match3Goal>("Match3.Goal"))
                .Set("_goalsRoot", Kit.Obj("Goals", hud.transform).transform);
        }

        // Victory or defeat, a new try of the same level, and the way back to the palace.
        static void EndWindow(Transform parent, Match3SceneManager manager)
        {
            var window = Kit.Window<Match3GameEndWindow>("Match3GameEndWindow", parent);
            var root = window.transform;
            window.Set("_winObject", Text(root, "WinText", "match3.win"));
            window.Set("_looseObject", Text(root, "LoseText", "match3.lose"));
            Kit.Button("RestartButton", root, window.OnRestartLevelClick);
            Kit.Button("CloseButton", root, manager.CloseButtonPressed);
        }

        static GameObject Text(Transform parent, string name, string key)
        {
            var text = Kit.Add<TextMeshProUGUI>(parent, name);
            text.gameObject.AddComponent<TranslatorHelper>().LocalizationKey = key;
            return text.gameObject;
        }
    }
}
