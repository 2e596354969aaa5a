/*
 * Runs a match-3 board: it keeps the grid of gems and cells, turns player swaps and clicks into
 * timed swap records, finds line combinations, blows queued gems, and refills holes by falling and
 * by spawning at the top. Each frame, Update advances gems, spawns, checks end and no-move
 * conditions, shows hints and resolves one finished swap. LateUpdate then blows queued gems, drops
 * gems into holes and rechecks queued gems for new combinations. Gems report back through
 * callbacks wired when they are created, and those callbacks clear grid slots, trigger near blows
 * and re-queue gems. Reset must run first, and _buildInProgress blocks input and late processing
 * while FillBoardWithGemsRoutine builds the board.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiriZa.Match3.LevelConfiguration;
using MiriZa.Match3.Scriptable;
using UnityEngine;

namespace MiriZa.Match3
{
	/// <summary>
	/// Represents and manages gameboard data. Allows game management - gem swap, click etc.
	/// </summary>
	[ExecuteInEditMode]
	public class GameBoard : IBoard
	{
		#region inner types

		/// <summary>
		/// A pair of adjacent gems being exchanged. It keeps their starting positions and movement
		/// settings so the exchange can be written into the grid and later reversed.
		/// </summary>
		public class Swap
		{
			/// <summary>
			/// Swap is the first move. Return is the move back after a swap that made no
			/// combination; ManageSwap sends Return pairs to CheckSwapEnd instead of CheckSwap.
			/// </summary>
			public enum SwapStage
			{
				Swap,
				Return
			}

			public Gem gem1;
			public Gem gem2;
			public SwapStage stage;
			/// <summary>
			/// Absolute Time.time after which ManageSwap may resolve this pair. It is set from the
			/// longer of the two SwapTo durations.
			/// </summary>
			public float EndTime;
			public Vector3 initPos1, initPos2;
			/// <summary>
			/// Snapshots taken from GetSettings. After they are exchanged, each gem is placed by
			/// the other's settings; SwapSettings reads settings1.x/y for gem1's new position.
			/// </summary>
			public Gem.GemMovementSettings settings1;
			public Gem.GemMovementSettings settings2;

			/// <summary>
			/// Set after the first SwapSettings call. A second call (the swap back) can then detect
			/// that a gem was destroyed in between.
			/// </summary>
			bool swapped;

			/// <summary>
			/// Calls StartSwap on both gems and records their positions and settings before SwapGem
			/// starts moving them.
			/// </summary>
			public Swap(Gem g1, Gem g2)
			{
				gem1 = g1;
				gem2 = g2;
				gem1.StartSwap();
				gem2.StartSwap();
				initPos1 = g1.transform.localPosition;
				initPos2 = g2.transform.localPosition;
				settings1 = gem1.GetSettings();
				settings2 = gem2.GetSettings();
			}

			/// <summary>
			/// Both grid slots are cleared before either gem is written back. Otherwise clearing
			/// the second gem's old slot would erase the first gem just written there. Example:
			/// gem1 at (2,3) and gem2 at (3,3) end up as gem1 at (3,3) and gem2 at (2,3). Calling
			/// it twice restores the original layout. It returns false only on the second call when
			/// a gem is gone.
			/// </summary>
			public bool SwapSettings(GameBoard board, bool updatePosition)
			{
				if (swapped)
				{
					// One gem was destroyed during the swap, so the survivor's swap state is
					// stopped. The caller then skips the return animation.
					if (gem1 == null || gem2 == null)
					{
						if (gem1 != null)
							gem1.StopSwap();
						if (gem2 != null)
							gem2.StopSwap();
						return false;
					}
				}
				if (gem1 != null)
					board.Gems[gem1.x, gem1.y] = null;
				if (gem2 != null)
					board.Gems[gem2.x, gem2.y] = null;
				var swap = settings1;
				settings1 = settings2;
				settings2 = swap;
				if (gem1 != null)
				{
					gem1.SetSettings(settings1);
					board.Gems[gem1.x, gem1.y] = gem1;
				}
				if (gem2 != null)
				{
					gem2.SetSettings(settings2);
					board.Gems[gem2.x, gem2.y] = gem2;
				}
				// Snaps the transforms to the new cell centres. CheckSwap passes true for the
				// commit and false for the swap back, which is animated instead.
				if (updatePosition)
				{
					if (gem1 != null)
						gem1.transform.localPosition = board.GetCellLocalPosition(settings1.x, settings1.y);
					if (gem2 != null)
						gem2.transform.localPosition = board.GetCellLocalPosition(settings2.x, settings2.y);
				}
				swapped = true;
				return true;
			}
		}
		#endregion

		/// <summary>
		/// Swaps in flight. ManageSwap resolves at most one per frame: the first whose time has
		/// passed and whose gems have stopped moving.
		/// </summary>
		readonly List<Swap> _swapPairs = new List<Swap>();
		/// <summary>
		/// Gems whose surroundings changed. LateCheckCombinations tests them only after
		/// LateCheckForHoles has run.
		/// </summary>
		readonly List<Gem> _gemsToCheckCombinations = new List<Gem>();
		/// <summary>
		/// Gems LateBlow will destroy. AddLateBlow keeps the list free of duplicates.
		/// </summary>
		readonly List<Gem> _gemsToLateBlow = new List<Gem>();
		/// <summary>
		/// Maps the gem that started a combination to that combination. LateBlow uses it to blow
		/// each group first and to decide whether the initiator becomes a combo magic gem.
		/// </summary>
		readonly Dictionary<Gem, List<Gem>> _gemsToLateBlowInitiators = new Dictionary<Gem,List<Gem>>();
		/// <summary>
		/// Spawn cell per column, keyed by x. A column may hold at most one, because Dictionary.Add
		/// throws on a repeated key.
		/// </summary>
		readonly Dictionary<int, Cell> _spawnCells = new Dictionary<int, Cell>(); 

		private GameBoardSolver _solver;
		private long _score;
		/// <summary>
		/// Time of the last board activity. Update waits 1 to 1.2 seconds past it before checking
		/// for out-of-moves, no combinations or finished goals. It can be set into the future to
		/// postpone those checks.
		/// </summary>
		private float _lastBoardAction;
		/// <summary>
		/// Zero disables spawning. Otherwise TrySpawnGems runs once Time.time passes it and then
		/// pushes it TICK ahead.
		/// </summary>
		private float _nextSpawnTime;
		/// <summary>
		/// Random gem ids are drawn as 1 + Range(0, n). For n = 5 this gives ids 1 to 5.
		/// </summary>
		private int _currentGemsVariants;
		private int _gemsBlowed;
		private int _movesLeft;
		private float _lastHintTime;
		public static int HINT_DELAY = 7; // seconds
		private float _nextSparkIn = 6f; // seconds
		private bool _buildInProgress = true;
		private bool _finishInProgress;
		private int _lastCrossColumn = -1;
		private int _crossesLeft; // cross - bottom-line gems which need be destroyed to end level 
		private int _crossesPredefined;
		private int _crossesOnField;
		private int _gemsLeftToCross;
		/// <summary>
		/// Counts click- or move-activated magic gems on the board. While it is nonzero, the
		/// no-more-combinations event is suppressed. It rises on creation and promotion, drops in
		/// OnMagicUsed, and is zeroed by Reset, Clear and RespawnGems.
		/// </summary>
		private int _magicGemsCount = 0;

		public GameBoard()
		{
		}

		/// <summary>
		/// The setter clamps at zero, so with 1 move left, MovesLeft -= 2 gives 0. Writes to
		/// _movesLeft directly bypass the clamp.
		/// </summary>
		public int MovesLeft { get { return _movesLeft; } set { _movesLeft = Mathf.Max(0,value);} }

		/// <summary>
		/// Fetched lazily from the same GameObject on first use.
		/// </summary>
		private GameBoardSolver Solver { get { return _solver ?? (_solver = GetComponent<GameBoardSolver>()); } }

		/// <summary>
		/// Order matters: Clear rebuilds the arrays, and StopAllCoroutines keeps a running fill or
		/// finish routine from touching the new arrays. Goals come from the level or from generated
		/// defaults. Gems are filled only in play mode; edit mode shows predefined gems through
		/// RestorePredefinedEditor.
		/// </summary>
		public override void Reset()
		{
			IsPaused = false;
			Clear();
			StopAllCoroutines();
			_buildInProgress = true;
			_finishInProgress = false;

			_crossesLeft = 0;
			_magicGemsCount = 0;
			if (Level.LevelGoals.Count > 0)
			{
				Goals.LoadGoals(Level.LevelGoals);
				foreach (LevelConfiguration.GoalInfo info in Level.LevelGoals)
				{
					// A gem goal whose gem is destroyed at the bottom line sets the cross count.
					// If several such goals exist, the last one wins.
					if (info.Type == LevelConfiguration.GoalType.Gem && Settings.GetGemById(info.SerializedId).IsDestroyableAtBottomLine)
					{
						_crossesLeft = info.Count;
						// Integer Random.Range excludes the upper bound, so this yields 4 to 9.
						_gemsLeftToCross = UnityEngine.Random.Range(4, 10); // we gonna need drop this down _gemsLeftToCross amont of gems, then spawn cross
					}
				}
			}
			else
			{
				Goals.LoadGoals(Level.GenerateDefaultGoals());
			}
			// Applied after Clear's BuildCells, overwriting the default cells with the level's
			// cell, effect and negative ids.
			RestoreCellsSettings();
			RestorePredefinedEditor();
			if (Application.isPlaying)
			{
				_lastBoardAction = Time.time;
				// The spawn timer starts here, but TrySpawnGems only runs after the build
				// finishes.
				_nextSpawnTime = Time.time + 0.5f;

				StartCoroutine(FillBoardWithGemsRoutine(0f));
				if (OnGameStartLoading != null)
					OnGameStartLoading();
			}
		}

		/// <summary>
		/// Clear all gameboard object, create new Gems, Cells array
		/// </summary>
		public override void Clear()
		{
			// Events fire with the fresh score and moves so listeners reset too. The arrays are
			// replaced before ClearGems, which detaches OnDestroyEnd so old gems never write into
			// the new grid.
			_magicGemsCount = 0;
			_swapPairs.Clear();
			_gemsToLateBlow.Clear();
			_gemsToLateBlowInitiators.Clear();
			_gemsToCheckCombinations.Clear();
			_currentGemsVariants = Level.GemsVariants;
			_score = 0;
			if (OnScoreChanged != null)
				OnScoreChanged(_score);
			_gemsBlowed = 0;
			_movesLeft = Level.Moves;
			if (OnMovesCountChanged != null)
				OnMovesCountChanged(MovesLeft);

			Gems = new Gem[BoardSize.x, BoardSize.y];
			Cells = new Cell[BoardSize.x, BoardSize.y];

			ClearGems();
			ClearCellsRoot();
			BuildCells();
		}

		
		/// <summary>
		/// The neighbour is chosen along the dominant axis of the normal, and ties go vertical. For
		/// example, (0.8, -0.3) targets x+1 and (0.5, 0.5) targets y+1. No move is spent here;
		/// CheckSwap spends it once the swap resolves.
		/// </summary>
		public void SwapGem(Gem gem, Vector2 normal)
		{
			if (_movesLeft <= 0)
				return; // cant swap anything
			
			if (_buildInProgress || _finishInProgress)
				return;
			
			if (gem == null || !gem.IsSwappable)
				return;

			int x, y;
			if (Mathf.Abs(normal.x) > Mathf.Abs(normal.y))
			{
				x = gem.x + (int)Mathf.Sign(normal.x);
				y = gem.y;
			}
			else
			{
				x = gem.x;
				y = gem.y + (int)Mathf.Sign(normal.y);
			}
			var target = GetGem(x, y);
			if (target == null || !target.IsSwappable)
				return;

			// The record is queued before the animations start. EndTime is the longer of the two
			// SwapTo durations, added to now.
			var swap = new Swap(gem, target);
			_swapPairs.Add(swap);
			float t2 = target.SwapTo(false, gem.transform.localPosition);
			float t1 = gem.SwapTo(true, target.transform.localPosition);
			swap.EndTime = Mathf.Max(t1, t2) + Time.time;
		}

		/// <summary>
		/// Click-activated magic gems spend a move and are queued to blow. Any other swappable gem
		/// is offered a random combo level from 4 to 6 and is converted without spending a move if
		/// Settings has a gem for it.
		/// </summary>
		public void TouchGem(Gem gem)
		{
			if (_buildInProgress || _finishInProgress)
				return;
			if (!gem.IsSwappable)
				return;
			if (gem.Data.IsMagicActivatedByClick)
			{
				if (_movesLeft <= 0)
					return;
				_lastBoardAction = Time.time;
				MovesLeft--;
				if (OnMovesCountChanged != null)
					OnMovesCountChanged(MovesLeft);
				AddLateBlow(gem);
				return; // drop other
			}
			// 4=>combo4, 5=>combo5
			int newLevel = UnityEngine.Random.Range(4, 7); // we need call it here, cuz it affact other gems
			GemItem cg = Settings.GetGemForCombo(gem.Data, newLevel);
			if (cg != null)
			{
				gem.SetType(cg, true);
				_magicGemsCount++;
			}
		}

		private void Start()
		{
			// Caches must be ready before any gem or cell lookup through Settings.
			Settings.InitCaches();
		}

		/// <summary>
		/// Runs after the return animation. Both surviving gems are queued for checks, because the
		/// board may have changed while they moved back.
		/// </summary>
		private void CheckSwapEnd(Swap pair)
		{
			if (pair.gem1 != null)
			{
				if (!_gemsToCheckCombinations.Contains(pair.gem1))
					_gemsToCheckCombinations.Add(pair.gem1);
			}
			if (pair.gem2 != null)
			{
				if (!_gemsToCheckCombinations.Contains(pair.gem2))
					_gemsToCheckCombinations.Add(pair.gem2);
			}
		}

		/// <summary>
		/// The swap is written into the grid first so GetCombination sees the gems in their new
		/// places. When both gems share Data, only the first is checked.
		/// </summary>
		private void CheckSwap(Swap pair)
		{
			Gem g1 = pair.gem1;
			Gem g2 = pair.gem2;
			
			if (g1 == null && g2 == null)
				return;
			
			pair.SwapSettings(this, true);
			// we need to check for combinations even if no combination was created
			List<Gem> combo1 = g1 != null ? GetCombination(g1) : null;
			List<Gem> combo2 = g2 != null && (g1 == null || g1.Data != g2.Data) ? GetCombination(g2) : null;
			bool noCombo = combo1 == null && combo2 == null;
			
			// No line formed. A swapped magic gem still spends a move and blows. Otherwise the
			// second SwapSettings restores the grid, the gems animate back, and the pair is
			// re-queued in the Return stage.
			if (noCombo)
			{
				// magic bomb stuff
				if ((g1 != null && g1.IsMagic) || (g2 != null && g2.IsMagic))
				{
					BlowMagicAtSwap(g1);
					BlowMagicAtSwap(g2);
					MovesLeft--;
					if (OnMovesCountChanged != null)
						OnMovesCountChanged(MovesLeft);
					return;
				}
				// False means a gem was destroyed mid-swap, so there is nothing to send back.
				if (!pair.SwapSettings(this, false)) // half end
					return;
				Match3SharedAudio.PlaySound(Settings.WrongSwapSound);
				// swap back
				float t1 = g1.SwapTo(false, pair.initPos1, true);
				float t2 = g2.SwapTo(true, pair.initPos2, true);
				pair.EndTime = Time.time + Mathf.Max(t1, t2);
				pair.stage = Swap.SwapStage.Return;
				_swapPairs.Add(pair);
			}
			else
			{
				// A combination formed: one move is spent, swap state ends, and bottom-line gems
				// are tested. Swappable magic gems are queued on their own; the combos are
				// registered with their initiators.
				MovesLeft--;
				if (OnMovesCountChanged != null)
					OnMovesCountChanged(MovesLeft);
				if (g1 != null)
				{
					g1.StopSwap();
					if (g1.Data.IsDestroyableAtBottomLine)
						CheckCross(g1);
				}
				if (g2 != null)
				{
					g2.StopSwap();
					if (g2.Data.IsDestroyableAtBottomLine)
						CheckCross(g2);
				}
				if (g1 != null && g1.IsMagic && g1.IsSwappable)
				{
					AddLateBlow(g1);
				}
				if (g2 != null && g2.IsMagic && g2.IsSwappable)
				{
					AddLateBlow(g2);
				}
				AddLateBlow(combo1, g1);
				AddLateBlow(combo2, g2);
			}
		}

		/// <summary>
		/// Only the first list registered for an initiator is kept in the map. The gems of any list
		/// are still queued individually. A null list registers nothing.
		/// </summary>
		private void AddLateBlow(List<Gem> list, Gem initiator = null)
		{
			if (list != null && initiator != null && !_gemsToLateBlowInitiators.ContainsKey(initiator))
			{
				_gemsToLateBlowInitiators.Add(initiator, list);
			}
			if (list == null)
				return;
			foreach (Gem gem in list)
			{
				AddLateBlow(gem);
			}
		}

		private void AddLateBlow(Gem gem)
		{
			if (gem != null && !_gemsToLateBlow.Contains(gem))
			{
				_gemsToLateBlow.Add(gem);
			}
		}

		/// <summary>
		/// Used when a swap made no line: magic gems blow, and bottom-line gems are checked for
		/// removal.
		/// </summary>
		private void BlowMagicAtSwap(Gem gem)
		{
			if (gem == null)
				return;
			gem.StopSwap();
			if (gem.IsMagic)
			{
				AddLateBlow(gem);
			}
			else
			{
				if (gem.Data.IsDestroyableAtBottomLine)
				{
					CheckCross(gem);
				}
			}
		}

		/// <summary>
		/// Walks outward in all four directions, collecting contiguous matching gems. A direction
		/// needs two or more others to count. Example: matches at (3,2), (3,1) and (4,3) around
		/// (3,3) give vertical 2 and horizontal 1, so the result is the three vertical gems. If
		/// both directions qualify, the cross shape is returned with the gem itself once.
		/// </summary>
		private List<Gem> GetCombination(Gem gem, bool checkPredefined = false)
		{
			// Non-combinable or already blowing gems never start a combination.
			if (!gem.Data.IsCombinable || gem.IsBlowing())
				return null;
			List<Gem> vertical = new List<Gem>();
			List<Gem> horizontal = new List<Gem>();

			// up
			int x = gem.x;
			int y = gem.y - 1;
			while (y >= 0)
			{
				Gem o = GetGem(x, y);
				var check = CheckCombinationHelper(gem, o, x, y, checkPredefined);
				if (!check)
					break;
				y--;
				vertical.Add(o);
			}

			// down
			y = gem.y + 1;
			while (y < BoardSize.y)
			{
				Gem o = GetGem(x, y);
				var check = CheckCombinationHelper(gem, o, x, y, checkPredefined);
				if (!check)
					break;
				y++;
				vertical.Add(o);
			}

			// left
			y = gem.y;
			x = gem.x - 1;
			while (x >= 0)
			{
				Gem o = GetGem(x, y);
				var check = CheckCombinationHelper(gem, o, x, y, checkPredefined);
				if (!check)
					break;
				x--;
				horizontal.Add(o);
			}

			// right
			x = gem.x + 1;
			while (x < BoardSize.x)
			{
				Gem o = GetGem(x, y);
				var check = CheckCombinationHelper(gem, o, x, y, checkPredefined);
				if (!check)
					break;
				x++;
				horizontal.Add(o);
			}

			if (vertical.Count > 1 && horizontal.Count > 1)
			{
				vertical.AddRange(horizontal);
				vertical.Add(gem);
				return vertical;
			}
			if (vertical.Count > 1)
			{
				vertical.Add(gem);
				return vertical;
			}
			if (horizontal.Count > 1)
			{
				horizontal.Add(gem);
				return horizontal;
			}
			return null;
		}

		/// <summary>
		/// Checks if gems can form combinations 
		/// </summary>
		private bool CheckCombinationHelper(Gem gem, Gem target, int x, int y, bool checkPredefined)
		{
			if (target != null && !target.IsBlowing() && gem.Data == target.Data)
			{
				if (_buildInProgress || target.IsCombinable)
					return true;
			}
			if (checkPredefined && _buildInProgress)
			{
				if (Level.GetCellInfo(x, y).GemId == gem.Data.Id)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Gems animate even during the build, but nothing else runs then. Out of moves finishes
		/// the game after 1.2 idle seconds. Finished goals finish it after 1 idle second. Hints and
		/// swap resolution stop once finishing has begun.
		/// </summary>
		private void Update()
		{
			if (IsPaused)
				return;
			float t = Time.time;
			float dt = Time.deltaTime;
			UpdateGems(t, dt);
			if (_buildInProgress)
				return;
			TrySpawnGems(t, dt);

			var noActionDelay = _lastBoardAction + 1.2f < Time.time;
			// check we run out of moves
			if (noActionDelay && _movesLeft <= 0)
			{
				_finishInProgress = true;
				StartCoroutine(GameFinishRoutine());
				return;
			}
			// no combinations
			if (_lastBoardAction + 1f < t)
			{
				// The solver has finished, no swappable pair exists, no activatable magic gem
				// exists, and moves remain, so the player is stuck.
				if (Solver.IsFinished() && Solver.GetPairCount() == 0 && _magicGemsCount == 0 && _movesLeft > 0)
				{
					Debug.LogWarning("No more moves");
					// Pushing the action time 5 seconds ahead delays the next check by 6 seconds.
					_lastBoardAction = t + 5f;
					if (OnNoMoreCombinations != null)
						OnNoMoreCombinations();
					return;
				}
			}
			if (_finishInProgress)
				return;
			// check if we completed all level goals
			var haveEnoughMoves = _movesLeft > 0;
			if (_lastBoardAction + 1f < t && Goals.GoalsFinished() && haveEnoughMoves)
			{
				_finishInProgress = true;
				StartCoroutine(GameFinishRoutine());
				return;
			}
			ShowHint(t, dt);
			ManageSwap(t, dt);
		}

		/// <summary>
		/// Blowing runs before hole handling, and combination checks run after it, so checks see
		/// settled slots. Combination checks are skipped while the game is finishing.
		/// </summary>
		private void LateUpdate()
		{
			if (IsPaused || _buildInProgress)
				return;
			float t = Time.time;
			LateBlow(t);
			LateCheckForHoles();		// needs be called ALWAYS before any gem checkings
			if (_finishInProgress)
				return;
			LateCheckCombinations();
		}

		private void UpdateGems(float t, float dt)
		{
			if (Gems == null)
				return;
			for (int x = 0; x < BoardSize.x; x++)
			{
				for (int y = 0; y < BoardSize.y; y++)
				{
					var gem = Gems[x, y];
					if (gem != null)
						gem.ManualUpdate(t, dt);
				}
			}
		}

		/// <summary>
		/// Initiator groups are blown first so combo magic creation sees each whole group. Their
		/// gems are removed from the queue, and whatever remains is blown as one batch with its
		/// first gem as initiator and no combo magic.
		/// </summary>
		private void LateBlow(float t)
		{
			if (_gemsToLateBlow.Count <= 0)
				return;
			_lastBoardAction = t;
			// FIRST we check combinations for all gems that caused any magic bomb
			foreach (Gem initiator in _gemsToLateBlowInitiators.Keys)
			{
				FindAndBlowLateCombination(initiator, _gemsToLateBlowInitiators[initiator]);
			}
			_gemsToLateBlowInitiators.Clear();
			// THEN we blow all other magic bombs
			if (_gemsToLateBlow.Count > 0)
				BlowCombination(_gemsToLateBlow, _gemsToLateBlow[0], false);
			_gemsToLateBlow.Clear();
		}

		/// <summary>
		/// A combo counts as full only when every gem shares the initiator's Data. A three-in-a-row
		/// of one colour qualifies; a mixed list built by OnMagicUsed does not.
		/// </summary>
		private void FindAndBlowLateCombination(Gem gem, List<Gem> combo)
		{
			bool fullCombo = true;
			foreach (Gem g in combo)
			{
				if (g.Data == gem.Data)
					continue;
				fullCombo = false;
				break;
			}
			BlowCombination(combo, gem, fullCombo);
			foreach (Gem g in combo)
			{
				_gemsToLateBlow.Remove(g);
			}
		}

		private void BlowCombination(List<Gem> combination, Gem initiator, bool createComboMagic)
		{
			// blow all gems in combination
			int scoreForGem = IBoard.GEM_COST * combination.Count;
			if (combination.Count > 3)
				scoreForGem = (int)(scoreForGem * Mathf.Pow(1.3f, combination.Count - 3));
			_score += scoreForGem;
			if (OnScoreChanged != null)
				OnScoreChanged(_score);
			// count score only for goals
			Goals.DoCountScore(scoreForGem);
			if (!initiator.IsMagic)
				Match3SharedAudio.PlaySound(Settings.CombinationSound);
			// chek if initiator is magic - else - do animation
			var blowIndex = initiator.IsMagic ? initiator.MagicBlowIndex : 0;
			foreach (Gem g in combination)
			{
				// Near-blow gems only take a hit and stay in place.
				if (g.IsDestroybleByNearBlow)
				{
					g.NearBlow(blowIndex);
					continue;
				}
				// Blockers that are neither magic nor combinable are destroyed only if magic can
				// destroy them.
				if (!g.IsMagic && !g.IsCombinable)
				{
					if (g.IsDestroybleByMagic)
						g.Blow(initiator, false);
					continue;
				}
				// The initiator of a full combo is promoted in place rather than destroyed. It
				// still counts as one destroyed gem for its cell and the goals.
				if (createComboMagic && g == initiator)
				{
					var data = g.Data;
					var gem = Settings.GetGemForCombo(data, combination.Count);
					if (gem != null)
					{
						g.SetType(gem, true);
                        _magicGemsCount += (gem.IsMagicActivatedByClick || gem.IsMagicActivatedByMove) ? 1 : 0;
						Cells[g.x, g.y].GemDestroyed();
						Goals.DoCountGem(data, 1);
						continue;
					}
				}
				g.Blow(initiator, false);
			}
		}

		/// <summary>
		/// The queue is copied so entries can be removed while iterating. Gems in a found combo are
		/// removed so they do not start a second, overlapping combo. Unstable gems are dropped by
		/// the final Clear and must be queued again later.
		/// </summary>
		private void LateCheckCombinations()
		{
			if (_gemsToCheckCombinations.Count <= 0)
				return;
			var checks = new List<Gem>();
			checks.AddRange(_gemsToCheckCombinations);
			foreach (Gem gem in checks)
			{
				if (!gem.IsStable || !_gemsToCheckCombinations.Contains(gem))
					continue;
				var combo = GetCombination(gem);
				if (combo == null)
					continue;
				foreach (Gem g in combo)
				{
					_gemsToCheckCombinations.Remove(g);
				}
				AddLateBlow(combo, gem);
			}
			_gemsToCheckCombinations.Clear();
		}

		/// <summary>
		/// Check if we can drop any gem obove any holes
		/// </summary>
		private void LateCheckForHoles()
		{
			// find any hole in the board 
			for (int x = 0; x < BoardSize.x; x++)
			{
				for (int y = 0; y < BoardSize.y; y++)
				{
					var checkCell = Cells[x, y];
					var checkGem = Gems[x, y];
					if (checkCell.Data.IsContainer && checkGem == null)
					{
						// is any gem is on the top of hole - trigger this gem to fall
						var triggered = TriggerUpperGemToFall(x, y);
						// Stops scanning this column for the frame. The remaining holes are
						// handled on later frames.
						if (triggered)
							break;
						// now check if gem can fall diagonally to hole
						var lowerCell = GetCell(x,y - 1);
						var lowerGem = GetGem(x, y - 1);
						if (lowerCell != null && lowerCell.Data.IsContainer)
						{
							if (lowerGem == null || !lowerGem.IsStable)
								continue;
						}
						if (!SomethingBlockingFallingFromTop(checkCell))
							continue;
						TryToDropSideGemIntoHole(x, y);
					}
				}
			}
		}

		/// <summary>
		/// Climbs the rows above the hole. In each row it tries the left neighbour falling right,
		/// then the right neighbour falling left. It stops at the first gem standing in the hole's
		/// own column.
		/// </summary>
		private bool TryToDropSideGemIntoHole(int x, int y)
		{
			// search for 1st blocking gem on top of the cell
			// searches top cells 
			for (int i = y + 1; i < BoardSize.y; i++)
			{
				Gem left = GetGem(x - 1, i);
				if (left != null && left.IsStable)
				{
					if (TryFallDiagonal(left, 1,true))
						return true;
				}
				Gem right = GetGem(x + 1, i);
				if (right != null && right.IsStable)
				{
					if (TryFallDiagonal(right, -1, true))
						return true;
				}
				var gem = GetGem(x, i);
				if (gem != null)
					return false;
			}
			return false;
		}

		/// <summary>
		/// Runs at most every HINT_DELAY seconds, and only after the solver finishes. The timer
		/// resets even when no pair exists. It marks one gem, chosen at random, from a random pair.
		/// </summary>
		private void ShowHint(float t, float dt)
		{
			if (_lastHintTime + HINT_DELAY > t)
				return;
			if (!Solver.IsFinished())
				return;
			_lastHintTime = t;
			if (Solver.GetPairCount() == 0)
				return;
			var pair = Solver.GetRandomPair();
			if (pair.Key != null)
			{
				var g = UnityEngine.Random.Range(0, 2) == 0 ? pair.Key : pair.Value;
				Settings.CreateHintInstanceAt(g.transform.position);
			}
			else
			{
				Debug.LogError("Null pair");
			}
		}

		/// <summary>
		/// Resolves one expired pair per frame. A Swap-stage pair is checked for combinations; a
		/// Return-stage pair only queues checks.
		/// </summary>
		private void ManageSwap(float t, float dt)
		{
			if (_swapPairs.Count <= 0)
				return;
			Swap timedOut = null;
			foreach (Swap pair in _swapPairs)
			{
				if (pair.EndTime < t && 
					!(pair.gem1 != null && pair.gem1.IsMoving) &&
					!(pair.gem2 != null && pair.gem2.IsMoving))
				{
					timedOut = pair;
					break;
				}
			}
			if (timedOut == null)
				return;
			_swapPairs.Remove(timedOut);
			if (timedOut.stage == Swap.SwapStage.Swap)
				CheckSwap(timedOut);
			else
				CheckSwapEnd(timedOut);
		}

		#region beginning filling with gems

		/// <summary>
		/// Fill board cells with gems
		/// </summary>
		/// <param name="delay">Delay before board fully builded (play all effects and animations while build)</param>
		/// <param name="noMoreMoves">if true, we just previously called FillBoardWithGemsRoutine - no need for second</param>
		IEnumerator FillBoardWithGemsRoutine(float delay = 0f, bool noMoreMoves = false)
		{
			// bord filling back effect
			yield return new WaitForSeconds(delay);
			if (delay > 0f) // it will be 0 in game start routine
			{
				for (int x = 0; x < BoardSize.x; x++)
					for (int y = 0; y < BoardSize.y; y++)
					{
						var cell = Cells[x, y];
						var gem = Gems[x, y];
						if (cell.Data.IsBlank || gem == null || !gem.Data.IsCombinable)
							continue;
						cell.GrabEffectBack(gem);
						gem.Blow(null, false);
					}
			}
			yield return new WaitForSeconds(delay);
			// now fill new gems 
			_spawnCells.Clear();
			for (int y = 0; y < BoardSize.y; y++)
			{
				for (int x = 0; x < BoardSize.x; x++)
				{
					Cell cell = Cells[x, y];
					// Spawn cells are recorded during each fill, so RespawnGems rebuilds the map
					// too.
					if (cell.IsSpawnCell) 
						_spawnCells.Add(x, cell);
					
					if (!cell.Data.IsContainer || Gems[x, y] != null)
						continue;
					int predefinedGemId = Level.GetCellInfo(x, y).GemId;
					// A respawn skips predefined gems, so every refilled slot gets a random gem.
					if (!noMoreMoves && Level != null && predefinedGemId > 0)
					{
						GemItem gemItem = Settings.GetGemById(predefinedGemId);
						cell.ApplyEffect(CreateGemAtcell(cell, gemItem));
						if (gemItem.IsDestroyableAtBottomLine)
						{
							_crossesOnField++;
							_crossesPredefined++;
							_crossesLeft--;
						}
						continue;
					}
					// using smart gem creation mechanics 
					var gemNum = 1 + UnityEngine.Random.Range(0, _currentGemsVariants);
					var randomGemItem = Settings.GetGemById(gemNum);
					var g = CreateGemAtcell(cell, randomGemItem);
					var avoidGemCombination = !noMoreMoves;
					var combo = GetCombination(g, avoidGemCombination);

					int it = 0;
					// Each reroll picks an id different from the previous one. The recheck ignores
					// predefined cells.
					while (combo != null && it++ < 20)
					{
						int prev = gemNum;
						while (gemNum == prev)
							gemNum = 1 + UnityEngine.Random.Range(0, _currentGemsVariants);
						randomGemItem = Settings.GetGemById(gemNum);
						g.SetType(randomGemItem);
						combo = GetCombination(g);
					}
					if (it >= 19)
						Debug.LogError("ERRR: it=" + it);
					cell.ApplyEffect(g);
				}
				yield return new WaitForSeconds(0.05f);
			}
			// tell solver that all gems added, we done here
			_solver.ResetGems(Gems);
			yield return new WaitForSeconds(0.5f);
			_buildInProgress = false;
			if (OnBoardBuildFinish != null)
				OnBoardBuildFinish();
		}

		#endregion

		#region in-game routines

		/// <summary>
		/// If moves are gone, the game ends at once with stars derived from the score. Otherwise
		/// leftover moves become bonus blasts: every 0.25 seconds, magic gems are re-queued and one
		/// random swappable plain gem becomes a level-4 combo gem and blows. The routine then waits
		/// for 1 idle second before pausing and reporting.
		/// </summary>
		IEnumerator GameFinishRoutine()
		{
			if (OnGameEndAnimationStart != null)
				OnGameEndAnimationStart();
			// immediatly stop game
			if (_movesLeft <= 0)
			{
				IsPaused = true;
				if (OnGameEnd != null)
					OnGameEnd(Goals.GoalsFinished(), Level.GetStarsCount(_score), _score);
				yield break;
			}

			// force all magic gems to try blow
			for (int x = 0; x < BoardSize.x; x++)
			{
				for (int y = 0; y < BoardSize.y; y++)
				{
					Gem gem = GetGem(x, y);
					if (gem != null && gem.IsMagic)
						AddLateBlow(gem);
				}
			}
            
			yield return new WaitForSeconds(1.25f);
			float currentCost = 0;
			while (_movesLeft > 0)
			{
				// before bomb blow force will be loss we activate new magics, we force all work in BlowCombination()
				for (int x = 0; x < BoardSize.x; x++)
				{
					for (int y = 0; y < BoardSize.y; y++)
					{
						Gem gem = GetGem(x, y);
						if (gem != null && gem.IsMagic) 
							AddLateBlow(gem);
					}
				}
				
				// Up to five random picks per tick. If all five miss, no move is spent that tick.
				for (int q = 0; q < 5; q++)
				{
					if (_movesLeft <= 0)
						break;
					_lastBoardAction = Time.time;
					Gem gem = GetGem(UnityEngine.Random.Range(0, BoardSize.x), UnityEngine.Random.Range(0, BoardSize.y));
					if (gem == null || gem.IsMagic || !gem.IsSwappable)
						continue;
					GemItem gemItem = Settings.GetGemForCombo(gem.Data, 4);
					if (gemItem != null)
						gem.SetType(gemItem); // make gem magic cross-bomb
					_gemsToLateBlow.Add(gem); // blow gem
					// Each blast costs 1.5 moves, with the fraction carried over. Costs go 1, 2,
					// 1, 2, so two blasts take 3 moves.
					currentCost += 1.5f;
					int cost = Mathf.FloorToInt(currentCost);
					currentCost -= cost;
					MovesLeft -= cost;
					if (OnMovesCountChanged != null)
						OnMovesCountChanged(MovesLeft);
					break;
				}
				yield return new WaitForSeconds(0.25f);
			}
			if (OnGameEndAnimationEnd != null)
				OnGameEndAnimationEnd();
			// Lets the cascades triggered by the blasts settle before the result is reported.
			while (_lastBoardAction + 1 > Time.time)
				yield return null;
			IsPaused = true;
			if (OnGameEnd != null)
				OnGameEnd(Goals.GoalsFinished(), Level.GetStarsCount(_score), _score);
		}

		#endregion

		/// <summary>
		/// Spawn new gems after some period
		/// It spawns in upper cells each one gem
		/// </summary>
		private void TrySpawnGems(float t, float dt)
		{
			// Every TICK seconds, each column with an empty spawn cell gets one random gem falling
			// into it. Columns without a spawn cell are skipped.
			if (_nextSpawnTime == 0 || t <= _nextSpawnTime)
				return;
			for (int x = 0; x < BoardSize.x; x++)
			{
				var cell = _spawnCells.GetOrDefault(x);
				if (cell == null || GetGem(cell.x, cell.y) != null)
					continue;
				var gemItem = Settings.GetGemById(1 + UnityEngine.Random.Range(0, _currentGemsVariants));
				SpawnGemAtTopOfTheCell(cell, gemItem);
				_lastBoardAction = Time.time;
			}
			_nextSpawnTime = t + TICK;
		}

		/// <summary>
		/// Create new gem at cell and start falling to cell
		/// Must be called from spawn cells only (so we can freely update their order in the field)
		/// </summary>
		private Gem SpawnGemAtTopOfTheCell(Cell cell, GemItem gemItem)
		{
			if (gemItem.MagicType != GemItemMagicType.None)
			{
				if (gemItem.IsMagicActivatedByClick || gemItem.IsMagicActivatedByMove)
					_magicGemsCount++;
			}
			Gem gem = Settings.GetGemInstance(GemsRoot.transform);
			gem.transform.localPosition = GetCellLocalPosition(cell.x, cell.y + 1);
			Gems[cell.x, cell.y] = gem;
			gem.OnDestroyEnd = OnGemDestroy;
			gem.OnBeginFall = OnGemBeginFalling;
			gem.OnFalledIntoCellEnd = OnGemEndFalling;
			gem.OnCellUpdated = UpdateCell;
			gem.OnGemFreedFromEffect = GemFreedFromEffect;
			gem.OnMagicUsed = OnMagicUsed;
			gem.Setup(gemItem, true);
			gem.FallTo(cell);
			return gem;
		}

		/// <summary>
		/// Create new gem at cell and start without falling to cell
		/// </summary>
		private Gem CreateGemAtcell(Cell cell, GemItem gemItem)
		{
			if (gemItem.MagicType != GemItemMagicType.None)
			{
				if (gemItem.IsMagicActivatedByClick || gemItem.IsMagicActivatedByMove)
					_magicGemsCount++;
			}
			Gem gem = Settings.GetGemInstance(GemsRoot.transform);
			gem.transform.localPosition = cell.transform.localPosition;
			Gems[cell.x, cell.y] = gem;
			gem.OnDestroyEnd = OnGemDestroy;
			gem.OnBeginFall = OnGemBeginFalling;
			gem.OnFalledIntoCellEnd = OnGemEndFalling;
			gem.OnCellUpdated = UpdateCell;
			gem.OnGemFreedFromEffect = GemFreedFromEffect;
			gem.OnMagicUsed = OnMagicUsed;
			gem.Setup(gemItem, false);
			gem.SetCell(cell.x, cell.y);
			return gem;
		}

		/// <summary>
		/// Builds the list of affected gems from the magic type. Cross5 is the gem plus its four
		/// neighbours. Circle13 covers offsets with |dx|+|dy| ≤ 2, which is 1+4+8 = 13 cells. The
		/// line types cover the whole row or column except the gem. Affected swappable gems inherit
		/// its blow index.
		/// </summary>
		private void OnMagicUsed(Gem gem)
		{
			_magicGemsCount--;
			// we need to mark gems and locate it in animation
			List<Gem> combination = new List<Gem>();
			switch (gem.Data.MagicType)
			{
				case GemItemMagicType.Cross5:
					PlayCircleMagicEffects(new IVector2(gem.x, gem.y), 2f);
					// cross 5
					combination.Add(gem);
					combination.Add(GetGem(gem.x - 1, gem.y));
					combination.Add(GetGem(gem.x + 1, gem.y));
					combination.Add(GetGem(gem.x, gem.y - 1));
					combination.Add(GetGem(gem.x, gem.y + 1));
					break;
				case GemItemMagicType.Circle13:
					PlayCircleMagicEffects(new IVector2(gem.x, gem.y), 3.5f);
					// circle 13
					for (int dx = -2; dx <= 2; dx++)
					{
						for (int dy = -2; dy <= 2; dy++)
						{
							if (Mathf.Abs(dx) + Mathf.Abs(dy) > 2)
								continue;
							combination.Add(GetGem(gem.x + dx, gem.y + dy));
						}
					}
					break;
				case GemItemMagicType.HorizontalLine:
					PlayLineMagicEffects(gem, true, 2);
					// horizontal line 10
					for (int tx = 0; tx < BoardSize.x; tx++)
					{
						Gem o = GetGem(tx, gem.y);
						if (o != gem)
							combination.Add(o);
					}
					break;
				case GemItemMagicType.VerticalLine:
					PlayLineMagicEffects(gem, false, 2);
					// vertical line 10
					for (int ty = 0; ty < BoardSize.y; ty++)
					{
						Gem o = GetGem(gem.x, ty);
						if (o != gem)
							combination.Add(o);
					}
					break;
			}
			// Off-board or empty positions return null and are dropped here.
			combination.RemoveAll(x => x == null);
			foreach (Gem g in combination)
			{
				if (g != gem && g.IsSwappable)
					g.MagicBlowIndex = gem.MagicBlowIndex;
			}
			AddLateBlow(combination, gem);
		}

		/// <summary>
		/// The scan is a box of ceil(radius) around the centre, clamped to the board. Gems inside
		/// the radius are pushed outward with force (R−d)/R. For R = 2 and d = 1, force is 0.5,
		/// giving a push of 0.25 and a delay of 0.05. The centre gem gets a zero direction.
		/// </summary>
		private void PlayCircleMagicEffects(IVector2 cell, float bombRadius)
		{
			int r = Mathf.CeilToInt(bombRadius);
			int minX = Mathf.Max(cell.x - r, 0);
			int maxX = Mathf.Min(cell.x + r, BoardSize.x);
			int minY = Mathf.Max(cell.y - r, 0);
			int maxY = Mathf.Min(cell.y + r, BoardSize.y);
			float sqrR = bombRadius*bombRadius;
			for (int x = minX; x < maxX; x++)
				for (int y = minY; y < maxY; y++)
				{
					Gem gem = GetGem(x, y);
					if (gem == null)
						continue;
					var delta = new Vector2(gem.x - cell.x, gem.y - cell.y);
					var sqrDist = delta.sqrMagnitude;
					if (sqrDist > sqrR)
						continue;
					float dist = Mathf.Sqrt(sqrDist);
					float force = (bombRadius - dist)/bombRadius;
					gem.PlayMagicSwing(delta.normalized*(force/2f), (1-force)/10f);
				}
		}

		private void PlayLineMagicEffects(Gem gem, bool horizontal, int bombRadius)
		{
			Vector2 hMove = new Vector2(0.25f, 0);
			Vector2 vMove = new Vector2(0, 0.25f);
			if (horizontal)
			{
				// for horizontal bombs - loop vertical cells 
				for (int x = 0; x < BoardSize.x; x++)
					for (int y = -bombRadius; y <= bombRadius; y++)
					{
						var py = gem.y + y;
						if (py == gem.y)
							continue;
						Gem g = GetGem(x, py);
						if (g == null)
							continue;
						// With radius 2: y = 1 gives force 2/3, y = 2 gives 1/3, and y = −1 gives
						// −2/3, pushing the opposite way. Each step of distance along the line
						// adds 0.05 seconds of delay.
						float force = (Mathf.Sign(y)*(bombRadius + 1) - y)/(bombRadius + 1);
						float delay = (1 - force)/20f;
						float objRange = Mathf.Abs((gem.x - g.x)/20f);
						g.PlayMagicSwing(vMove*force, delay + objRange);
					}
			}
			else
			{
				for (int y = 0; y < BoardSize.y; y++)
					for (int x = -bombRadius; x <= bombRadius; x++)
					{
						var px = gem.x + x;
						if (px == gem.x)
							continue;
						Gem g = GetGem(px, y);
						if (g == null)
							continue;
						float force = (Mathf.Sign(x) * (bombRadius + 1) - x) / (bombRadius + 1);
						float delay = (1 - force) / 20f;
						float objRange = Mathf.Abs((gem.y - g.y) / 20f);
						g.PlayMagicSwing(hMove * force, delay + objRange);
					}
			}
		}

		/// <summary>
		/// During the build, only the grid slot is cleared. Otherwise the cell is notified and the
		/// gem is removed from pending swaps. Neighbours that take near blows are hit, and those
		/// left without a negative are queued for checks. The solver and goals are then updated.
		/// </summary>
		private void OnGemDestroy(Gem gem)
		{
			Gems[gem.x, gem.y] = null;
			_lastBoardAction = Time.time;
			if (_buildInProgress)
				return;
			_gemsBlowed++;
			Cells[gem.x, gem.y].GemDestroyed();
			
			int x = gem.x;
			int y = gem.y;
			for (int i = y - 1; i >= 0; i--)
			{
				if (GetGem(x, i) == null)
				{
					y = i;
				}
			}

			// remove destroyed gem from swap pairs (since they may react smth)
			foreach (Swap swap in _swapPairs)
			{
				if (swap.gem1 == gem)
					swap.gem1 = null;
				if (swap.gem2 == gem)
					swap.gem2 = null;
			}
			// do near blow
			if (!gem.Data.IsDestroyableByNearBlow)
			{
				List<Gem> nearBlowTargets = new List<Gem>();
				Gem near = GetGem(gem.x, gem.y + 1);
				if (near != null && !nearBlowTargets.Contains(near))
					nearBlowTargets.Add(near);
				near = GetGem(gem.x, gem.y - 1);
				if (near != null && !nearBlowTargets.Contains(near))
					nearBlowTargets.Add(near);
				near = GetGem(gem.x + 1, gem.y);
				if (near != null && !nearBlowTargets.Contains(near))
					nearBlowTargets.Add(near);
				near = GetGem(gem.x - 1, gem.y);
				if (near != null && !nearBlowTargets.Contains(near))
					nearBlowTargets.Add(near);
				foreach (Gem g in nearBlowTargets)
				{
					if (!g.IsDestroybleByNearBlow)
						continue;
					g.NearBlow(gem.MagicBlowIndex);
					
					// add to later procession if any negative is left
					if (g.NegativeData == null && !_gemsToCheckCombinations.Contains(g))
						_gemsToCheckCombinations.Add(g);
				}
			}
			Solver.ResetGems(Gems);
			Goals.DoCountGem(gem.Data);
		}

		/// <summary>
		/// A swappable gem freed from an effect may complete a line, so it is queued for a check.
		/// </summary>
		private void GemFreedFromEffect(Gem gem)
		{
			if (gem.IsSwappable && !_gemsToCheckCombinations.Contains(gem))
				_gemsToCheckCombinations.Add(gem);
		}

		/// <summary>
		/// Called when gem started falling from previous cell
		/// </summary>
		private void OnGemBeginFalling(Gem gem, IVector2 fallFrom)
		{
			// Freshly spawned gems do not reset the solver or the action timer when they start
			// falling.
			if (gem.JustSpawned)
				return;
			Solver.ResetGems(Gems);
			_lastBoardAction = Time.time;
		}

		/// <summary>
		/// On gem touched 'desctination' cell - try to drop this gem lower (OPTIONAL)
		/// Called when gem goes to not-filled destination cell in a column above a hole
		/// </summary>
		private bool TriggerUpperGemToFall(int column, int fromY)
		{
			// Only the lowest gem above the hole is considered. It returns true once that gem is
			// asked to fall, even if TryFallStaightDown declines.
			for (int ty = fromY + 1; ty < BoardSize.y; ty++)
			{
				Gem target = GetGem(column, ty);
				if (target == null)
					continue;
				if (target.IsFallingNow || !target.IsFallableNow)		// we need check it here to prevent cascading falls
					return false;
				TryFallStaightDown(target);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Search for any gems that block falling to checked cell
		/// Alsao checks that there is spawn cell in the THIS COLUMN
		/// </summary>
		private bool SomethingBlockingFallingFromTop(Cell checkCell)
		{
			// Returns true when this column cannot be refilled from above. That happens with no
			// spawn cell, or when a static block or a never-falling gem sits between the cell and
			// the spawn cell.
			if (!_spawnCells.ContainsKey(checkCell.x))		// 1) no spawn cell == gem will not fall
				return true;
			
			for (int i = checkCell.y + 1; i < BoardSize.y; i++)
			{
				Gem gem = Gems[checkCell.x, i];
				Cell cell = Cells[checkCell.x, i];
				if (cell.Data.IsStaticBlock)		// 2) static gem (stone) dont let falling
					return true;
				if (gem != null && !gem.IsFallableSometimes) // 3) 'destroy on click' gems too
					return true;
				if (cell.IsSpawnCell)				// 4) spawn cell affects gem falling
					return false;
			}
			return true;
		}

		/// <summary>
		/// Try to drop down obove cells
		/// </summary>
		private bool TryFallStaightDown(Gem gem)
		{
			// Passes through non-container cells to the first container below and falls only if it
			// is empty. Example: a gem at y = 5 with a non-container at y = 4 and an empty
			// container at y = 3 falls to y = 3.
			if (gem == null || !gem.IsFallableNow)
				return false;
			Cell fall = null;
			Gem gm = null;
			int offset = 1;
			while (true)
			{
				fall = GetCell(gem.x, gem.y - offset);
				if (fall == null)
					break;
				if (fall.Data.IsContainer)
				{
					gm = GetGem(fall.x, fall.y);
					break;
				}
				offset++;
			}
			if (fall == null || gm != null || !fall.Data.IsContainer)
				return false;
			gem.FallTo(fall);
			return true;
		}

		/// <summary>
		/// Targets the empty container at (x+offset, y−1). When called from hole filling, it moves
		/// there directly. Otherwise it moves only if that column cannot be refilled from the top
		/// and the target would not let the gem drop further straight down.
		/// </summary>
		private bool TryFallDiagonal(Gem gem, int offset, bool dontCheckTargetConditions)
		{
			if (gem == null || !gem.IsFallableNow)		// IsFallableNow avoids recursion
				return false;
			Cell fall = null;
			Gem gm = null;

			fall = GetCell(gem.x + offset, gem.y - 1);
			if (fall == null)
				return false;
			if (fall.Data.IsContainer)
			{
				gm = GetGem(fall.x, fall.y);
			}
			if (gm != null || !fall.Data.IsContainer)
				return false;
			if (dontCheckTargetConditions)
			{
				gem.FallTo(fall);
				return true;
			}
			var lowerCell = GetCell(fall.x, fall.y - 1);
			var lowerGem = GetGem(fall.x, fall.y - 1);
			var simpleBoardCell = lowerCell == null || !lowerCell.Data.IsContainer || (lowerGem != null);
			if (SomethingBlockingFallingFromTop(fall) && simpleBoardCell)
			{
				gem.FallTo(fall);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true while the gem keeps falling, trying straight down, then right, then left.
		/// On landing it applies the cell effect and checks the bottom line or queues a combination
		/// check.
		/// </summary>
		private bool OnGemEndFalling(Gem gem)
		{
			if (TryFallStaightDown(gem))
				return true;
			if (TryFallDiagonal(gem, 1,false))
				return true;
			if (TryFallDiagonal(gem, -1,false))
				return true;
			Match3SharedAudio.PlaySound(Settings.FallSound, 0.1f);
			Cells[gem.x, gem.y].ApplyEffect(gem);
			if (gem.Data.IsDestroyableAtBottomLine)
				CheckCross(gem);
			else
			{
				if (gem.IsSwappable)
				{
					if (!_gemsToCheckCombinations.Contains(gem))
						_gemsToCheckCombinations.Add(gem);
				}
			}
			Solver.ResetGems(Gems);
			_lastBoardAction = Time.time;
			return false;
		}

		/// <summary>
		/// The gem is blown only if every cell beneath it is blank. On row 0 the loop is empty, so
		/// it always blows.
		/// </summary>
		private void CheckCross(Gem gem)
		{
			bool destroyGem = true;
			for (int i = gem.y - 1; i >= 0; i--)
			{
				if (!Cells[gem.x, i].Data.IsBlank)
				{
					destroyGem = false;
					break;
				}
			}
			if (destroyGem)
			{
				gem.Blow(null, true);
			}
		}

		/// <summary>
		/// Uses DestroyImmediate because the component also runs in edit mode. The root object
		/// itself is kept.
		/// </summary>
		private void ClearCellsRoot()
		{
			foreach (Cell c in CellsRoot.GetComponentsInChildren<Cell>(true))
			{
				if (c.gameObject != CellsRoot)
					DestroyImmediate(c.gameObject);
			}
			
		}

		/// <summary>
		/// Detaching OnDestroyEnd first keeps OnGemDestroy from running for gems of the discarded
		/// board.
		/// </summary>
		private void ClearGems()
		{
			Solver.ResetGems(null);
			foreach (Gem member in GemsRoot.GetComponentsInChildren<Gem>(true))
			{
				member.OnDestroyEnd = null;
				member.DoDestroy();
			}
		}

		private void RestoreCellsSettings()
		{
			if (Level == null)
				return;
			for (int x = 0; x < BoardSize.x; x++)
			{
				for (int y = 0; y < BoardSize.y; y++)
				{
					// Each cell's look and behaviour come from the level's ids for the cell, its
					// effect and its negative.
					Cell cell = Cells[x, y];
					CellInfo info = Level.GetCellInfo(x, y);
					CellItem cd = Settings.GetCellById(info.CellId);
					NegativeEffectItem negative = Settings.GetNegativeById(info.NegativeId);
					CellEffectItem cellEffect = Settings.GetCellEffectById(info.CellEffectId);
					cell.Setup(cd, info).SetCellEffect(cellEffect).SetNegative(negative);
                }
			}
		}

		private void RestorePredefinedEditor()
		{
			// Edit mode only. Cells with a predefined gem id above zero show that gem.
			if (Application.isPlaying || Level == null)
				return;
			for (int x = 0; x < BoardSize.x; x++)
			{
				for (int y = 0; y < BoardSize.y; y++)
				{
					Cell cell = Cells[x, y];
					int id = Level.GetCellInfo(x, y).GemId;
					if (id > 0)
					{
						GemItem gem = Settings.GetGemById(id);
						cell.SetEditorGem(gem);
					}
				}
			}
		}

		private void BuildCells()
		{
			// create all new cells and gems array
			CellItem defaultCell = Settings.GetCellById(1);
			for (int x = 0; x < BoardSize.x; x++)
			{
				for (int y = 0; y < BoardSize.y; y++)
				{
					Cell cell = Settings.GetCellInstance(CellsRoot.transform);
					cell.name = "Cell " + x + ":" + y;
					cell.Setup(defaultCell, null);
					cell.transform.localPosition = GetCellLocalPosition(x, y);
					cell.SetPosition(cell.transform.localPosition, x, y);
					Cells[x, y] = cell;
				}
			}
		}

		/// <summary>
		/// Called when gem is moved in falling current updating gameboard (sets gem into it new cell)
		/// </summary>
		private void UpdateCell(Gem gem, int oldx, int oldy, int x, int y)
		{
			if (oldx >= 0 && oldy >= 0)
				Gems[oldx, oldy] = null;
			Gems[x, y] = gem;
		}

		/// <summary>
		/// Blocks input and shuffles by blowing and refilling after 0.8 seconds, with noMoreMoves
		/// set so no predefined gems are placed. Pending swaps are dropped.
		/// </summary>
		public override void RespawnGems()
		{
			_buildInProgress = true;
			_lastBoardAction = Time.time;
			_magicGemsCount = 0;
			_swapPairs.Clear();
			StartCoroutine(FillBoardWithGemsRoutine(0.8f, true));
		}
	}
}
