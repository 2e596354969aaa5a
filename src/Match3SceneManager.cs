/*
 * Runs the match-3 scene. Start reads the level configuration from a JSON resource, then StartGame
 * runs 0.1 s later, loads a random level onto the board and hides the shutter. Match3 events then
 * resize the board sprite to the board's cell count and respawn gems once no combinations are
 * left.
 */
using ExEvent;
using MiriZa.Match3;
using MiriZa.Match3.LevelConfiguration;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Основной класс для сцены матч-3
/// </summary>
public class Match3SceneManager : BaseSceneManager {
    [SerializeField]
    private IBoard _board;

    [SerializeField]
    private SpriteRenderer _boardSprite;

    private NewConfig _config;

    #region Lifecycle

    protected override void Awake() {
        base.Awake();
    }

    public override void Initialize() {
        base.Initialize();
    }

    public void CloseButtonPressed() {
        GameManager.Instance.PalaceSceneShutter();
    }

    protected void Start() {
        LoadConfig();
        // The config must already be loaded when StartGame runs, so LoadConfig is called
        // synchronously before this delayed call.
        Invoke("StartGame", 0.1f);
    }

    private void StartGame() {
        // The integer Random.Range excludes its upper bound, so lev is 1 through 16.
        int lev = Random.Range(1, 17);
        var entry = _config.Packs[1].Levels[lev];
        _board.LoadLevel(entry);
        ShutterInterstitial.HideShutter();
    }
    #endregion Lifecycle

    private void LoadConfig() {
        var textAsset = Resources.Load<TextAsset>("Match3Config/NewConfig");
        _config = Newtonsoft.Json.JsonConvert.DeserializeObject<NewConfig>(textAsset.text);
    }

    [ExEventHandler(typeof(Match3Events.BoardStartLoading))]
    private void OnMatch3Start(Match3Events.BoardStartLoading e) {
        // The scale is 1/7 per cell, so a board 7 cells wide gets an x scale of 1.0 and one 9
        // cells wide gets about 1.29.
        _boardSprite.transform.localScale = new Vector3(0.14285715f * e.Board.BoardSize.x,
            0.14285715f * e.Board.BoardSize.y, 1);
    }

    [ExEventHandler(typeof(Match3Events.NoMoreCombinations))]
    private void OnNoMoreCombo(Match3Events.NoMoreCombinations e) {
        e.Board.RespawnGems();
    }
}
