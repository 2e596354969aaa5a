using System;
using MiriZa.Match3.Scriptable;
using UnityEngine;
using Object = System.Object;
using Random = System.Random;

namespace MiriZa.Match3
{
    /// <summary>
    /// Abstract board base that holds a shared instance, the current level, the cell and gem grids,
    /// settings, event callbacks and goals. It converts between grid indices and board-local
    /// positions. Concrete boards implement Reset, Clear and RespawnGems, and LoadLevel stores the
    /// level and then calls Reset. The cell grid is built on demand from the Cell children of
    /// CellsRoot. Level must be set before any coordinate method runs, since BoardSize comes from
    /// it.
    /// </summary>
    public abstract class IBoard : MonoBehaviour
    {
        public static int GEM_COST = 50;
        public static float CELL_SIZE = 1.28f;
        public static float TICK = 0.15f;

        public bool IsPaused;

        [SerializeField] protected Gem[,] Gems;
        public BoardSettingsItem Settings;
        public Action OnNoMoreCombinations;
        public Action OnBoardBuildFinish;
        public Action OnGameEndAnimationStart;
        public Action OnGameEndAnimationEnd;

        public Action<int> OnMovesCountChanged;
        public Action<long> OnScoreChanged;
        public GoalsManager Goals = new GoalsManager();


        private static IBoard _instance;

        public Action OnGameStartLoading;
        public GameEnd OnGameEnd;
        private Cell[,] _cells;

        public delegate void GameEnd(bool isWin, int stars,long score);

        public GameObject CellsRoot;
        public GameObject GemsRoot;
        public LevelConfiguration.LevelInfo Level;

        /// <summary>
        /// Returns the cached board or searches the scene once; Awake replaces the cache with the
        /// board that wakes.
        /// </summary>
        public static IBoard Instance =>
            _instance ?? (_instance = FindObjectOfType<IBoard>());

        public IVector2 BoardSize => Level.Size;

        public Cell[,] Cells
        {
            
            get
            {
                if (_cells == null)
                {
                    // The grid is built on first read, so a board loaded without a scan still
                    // returns its cells.
                    RescanForCells();
                }
                return _cells;
            }

            set { _cells = value; }
        }

       

        protected virtual void Awake()
        {
            _instance = this;
        }

        /// <summary>
        /// Both terms reduce to (cellX - (BoardSize.x - 1) / 2), so the result is that value times
        /// (CELL_SIZE + CellSpacing), centred on the board's origin. Example: width 8, spacing
        /// 0.02: column 0 is at -3.5 * 1.30 = -4.55 and column 7 at +4.55.
        /// </summary>
        public Vector3 GetCellLocalPosition(int cellX, int cellY)
    {
        var offsetX = (0.5f + cellX - BoardSize.x / 2f) * Settings.CellSpacing;
        var offsetY = (0.5f + cellY - BoardSize.y / 2f) * Settings.CellSpacing;
        var posX = (cellX - (BoardSize.x - 1) / 2f) * CELL_SIZE + offsetX;
        var posY = (cellY - (BoardSize.y - 1) / 2f) * CELL_SIZE + offsetY;

        return new Vector3(posX, posY);
    }

    public Cell GetCell(int xcell, int ycell)
    {
        // Indices off the board give null instead of throwing.
        if (ycell < 0 || xcell < 0 || xcell >= BoardSize.x || ycell >= BoardSize.y)
        {
            return null;
        }

        // This reads _cells directly rather than going through Cells, so the grid must already be
        // built.
        return _cells[xcell, ycell];
    }

    public Gem GetGem(int xcell, int ycell)
    {
        if (ycell < 0 || xcell < 0 || xcell >= BoardSize.x || ycell >= BoardSize.y)
        {
            return null;
        }

        return Gems[xcell, ycell];
    }

    public Gem GetGem(Vector3 worldPoint)
    {
        var localPoint = transform.InverseTransformPoint(worldPoint);
            
        // This is the inverse of GetCellLocalPosition. Example: width 8, spacing 0.02, local x
        // -4.55 gives -3.5 + 3.5 = 0, so column 0. Points off the board round to indices out of
        // range, and GetGem(x, y) then returns null.
        var x = Mathf.RoundToInt(localPoint.x / (CELL_SIZE + Settings.CellSpacing) + (BoardSize.x - 1) / 2f);
        var y = Mathf.RoundToInt(localPoint.y / (CELL_SIZE + Settings.CellSpacing) + (BoardSize.y - 1) / 2f);

        return GetGem(x, y);
    }

    public void LoadLevel(LevelConfiguration.LevelInfo level)
    {
        Level = level;
        Reset();
    }


    

    /// <summary>
    /// Places a gem for editing at the cell's local position. It does nothing without GemsRoot or
    /// when gemItem is null.
    /// </summary>
    public void AddEditorGem(GemItem gemItem, int x, int y)
    {
        if (GemsRoot == null)
            return;

        if (gemItem != null)
        {
            var go = Settings.GetGemInstance(GemsRoot.transform);
        
            go.transform.localPosition = GetCellLocalPosition(x, y);
        
            go.SetupEditor(gemItem, x, y);
        }
    }

    public abstract void Reset();
    public abstract void Clear();
    public abstract void RespawnGems();

    public void RescanForCells()
    {
        // Rebuilds the grid on every call. Inactive children are included, a cell whose x or y is
        // outside BoardSize throws, and if two cells share a position the later one wins.
        _cells = new Cell[BoardSize.x, BoardSize.y];
        foreach(var cell in CellsRoot.GetComponentsInChildren<Cell>(true))
        {
            _cells[cell.x, cell.y] = cell;
        }
    }


    }
}
