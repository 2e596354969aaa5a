/*
 * Plays the match-3 scene through the static Match3 helper. Enter taps the palace's Match3Button
 * and waits for a still board, and Level turns text rows into a LevelInfo. Load and Settle put a
 * level on the board and wait until every gem rests. Drag, Tap and FindSwap act as the player
 * through the board camera. HasLine and LineThrough look for lines of three on their own, so the
 * tests' expectations don't come from the game's matcher. Hud keeps only the screen lines for
 * moves, score and goals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LastHero.Start;
using MiriZa.Match3;
using MiriZa.Match3.LevelConfiguration;
using MiriZa.Match3.Scriptable;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

// The match-3 jobs, played from the palace's Match3Button: the level loads, the player drags and taps gems, the game ends.
public class Match3Tests
{
    [Fact]
    public void EnteringFromThePalaceBuildsALevelOfPackOneWithoutReadyLines()
    {
        using (var session = new Session())
        {
            var board = Match3.Enter(session);

            var level = board.Level;
            // The built level must equal, through its JSON, the level of pack 1 with the board's
            // LevelId, as read from the config in the game's resources.
            var config = JsonConvert.DeserializeObject<NewConfig>(File.ReadAllText(Path.Combine(PlayerLoop.ResourcesPath, "Match3Config", "NewConfig.json")));
            Assert.Equal(JsonConvert.SerializeObject(config.Packs[1].Levels[level.LevelId]), JsonConvert.SerializeObject(level));
            Assert.Equal(level.Moves, board.MovesLeft);
            // The board sprite is scaled by width over 7, so a 7-wide level draws at scale 1 and a
            // 6-wide one at about 0.857.
            Assert.Equal(level.Size.x / 7f, Game.Find("BoardSprite").transform.localScale.x, 4);
            foreach (var (x, y) in Match3.Squares(board))
            {
                var info = level.GetCellInfo(x, y);
                var cell = board.GetCell(x, y);
                var gem = board.GetGem(x, y);
                Assert.Equal(info.CellId, cell.Data.Id);
                Assert.Equal(info.CellEffectId, cell.SerializedCellEffectId);
                Assert.Equal(info.IsSpawnCell, cell.IsSpawnCell);
                // Only container cells hold a gem.
                Assert.Equal(cell.Data.IsContainer, gem != null);
                if (gem != null)
                {
                    Assert.Equal(info.NegativeId, gem.NegativeData == null ? 0 : gem.NegativeData.Id);
                    // A predefined gem must have exactly its id. A random one, with GemId 0, may
                    // have any id from 1 to GemsVariants.
                    Assert.InRange(gem.Data.Id, info.GemId > 0 ? info.GemId : 1, info.GemId > 0 ? info.GemId : level.GemsVariants);
                }
            }
            Assert.False(Match3.HasLine(board));
        }
    }

    [Fact]
    public void ADragIntoALineBlowsItScoresAndRefillsAndADragIntoNothingSwapsBack()
    {
        using (var session = new Session())
        {
            var board = Match3.Enter(session);
            Match3.Load(session, board, Match3.Level(5, new GoalInfo { Type = GoalType.Score, Count = 100000 }, Match3.RandomRows));

            Match3.FindSwap(session, board, true); // a board the player can play
            var (a, b) = Match3.FindSwap(session, board, false);
            // The positions are kept because a swap that makes no line must put each gem back
            // where it was.
            int ax = a.x, ay = a.y, bx = b.x, by = b.y;
            Match3.Drag(session, a, b);
            Match3.Settle(session, board);
            Assert.Same(a, board.GetGem(ax, ay));
            Assert.Same(b, board.GetGem(bx, by));
            // The swap back leaves moves at 5 and score 0.
            Assert.Equal(new[] { "Moves: 5", "Score: 0", "GoalCounter: 0/100000" }, Match3.Hud(session));

            (a, b) = Match3.FindSwap(session, board, true);
            Match3.Drag(session, a, b);
            Match3.Settle(session, board);
            var score = long.Parse(Match3.Hud(session)[1].Substring("Score: ".Length));
            // A line of three is worth at least three times GEM_COST.
            Assert.True(score >= 3 * IBoard.GEM_COST);
            // One move is used, and the score goal's counter follows the score.
            Assert.Equal(new[] { "Moves: 4", "Score: " + score, "GoalCounter: " + score + "/100000" }, Match3.Hud(session));
            Assert.False(Match3.HasLine(board));
        }
    }

    [Fact]
    public void OutOfMovesLosesRestartRebuildsGoalsMetWinAndCloseReturnsToThePalace()
    {
        using (var session = new Session())
        {
            var board = Match3.Enter(session);
            var lose = Match3.Level(1, new GoalInfo { Type = GoalType.Score, Count = 100000 }, Match3.RandomRows);
            Match3.Load(session, board, lose);
            var (a, b) = Match3.FindSwap(session, board, true);
            Match3.Drag(session, a, b);
            // With 1 move and an out-of-reach goal, the first swap ends the level with a loss.
            Match3.EndWindowShown(session);
            Assert.Contains("LoseText: Out of moves", session.ScreenLines());
            Assert.DoesNotContain("WinText: Victory!", session.ScreenLines());

            session.Game.Tap("RestartButton");
            Match3.Settle(session, board);
            Assert.Null(Game.Find("Match3GameEndWindow"));
            // Restart reloads the same LevelInfo object, with moves and score back at their start.
            Assert.Same(lose, board.Level);
            Assert.Equal(new[] { "Moves: 1", "Score: 0", "GoalCounter: 0/100000" }, Match3.Hud(session));

            // The goal equals the least score of a line of three, so one line wins the level.
            Match3.Load(session, board, Match3.Level(3, new GoalInfo { Type = GoalType.Score, Count = 3 * IBoard.GEM_COST }, Match3.RandomRows));
            (a, b) = Match3.FindSwap(session, board, true);
            Match3.Drag(session, a, b);
            Match3.EndWindowShown(session);
            Assert.Contains("WinText: Victory!", session.ScreenLines());
            // After the win moves read 0, though the level had 3, and the goal counter is replaced
            // by a done mark.
            Assert.Equal(new[] { "Moves: 0", "GoalDone: \u2713" }, Match3.Hud(session).Where(line => !line.StartsWith("Score")));

            session.Game.Tap("CloseButton");
            session.WaitFor("PalaceScene");
        }
    }
}

// The board as the player meets it, and levels drawn in the config's terms.
static class Match3
{
    /// <summary>
    /// Six rows of six random gems.
    /// </summary>
    public static readonly string[] RandomRows = Enumerable.Repeat(". . . . . .", 6).ToArray();

    public static GameBoard Enter(Session session)
    {
        session.WaitFor("PalaceScene");
        session.Game.Tap("Match3Button");
        session.WaitFor("Match3Scene");
        var board = UnityEngine.Object.FindObjectOfType<GameBoard>();
        Settle(session, board);
        return board;
    }

    // Rows from the top, cells apart: a digit is a predefined gem of that id, '.' a random one; a trailing
    // 'i' puts ice on it, 'c' chains, 'b' makes the cell busy. The top row spawns.
    public static LevelInfo Level(int moves, GoalInfo goal, params string[] rows)
    {
        // Width comes from the top row's token count, height from the row count.
        int w = rows[0].Split(' ').Length, h = rows.Length;
        var level = new LevelInfo { Size = new MiriZa.Match3.IVector2(w, h), GemsVariants = 4, Moves = moves, Score = 1000, CellInfos = new CellInfo[w * h] };
        level.LevelGoals.Add(goal);
        for (var i = 0; i < w * h; i++)
        {
            // CellInfos run column by column from the bottom: x is i / h and y is i % h, read from
            // row h - 1 - y. For a 6 by 6 board, i = 7 gives x 1 and y 1, the second token of the
            // fifth row.
            var cell = rows[h - 1 - i % h].Split(' ')[i / h];
            // A token with both 'i' and 'c' gets ice.
            var negative = cell.Contains('i') ? 1 : cell.Contains('c') ? 3 : 0;
            // Raw holds, in order: cell id 1, the busy flag, the negative id, the gem id (0 for
            // random) and the spawn flag, set only on the top row where y is h - 1.
            level.CellInfos[i] = new CellInfo { Raw = new[] { 1, cell.Contains('b') ? 1 : 0, negative, char.IsDigit(cell[0]) ? cell[0] - '0' : 0, i % h == h - 1 ? 1 : 0 } };
        }
        return level;
    }

    // What the player sees of the level: moves left, score and each goal's counter or done mark.
    public static List<string> Hud(Session session)
    {
        // Every line starting with Goal is kept, so both GoalCounter and GoalDone lines appear.
        return session.ScreenLines().Where(line => line.StartsWith("Moves: ") || line.StartsWith("Score: ") || line.StartsWith("Goal")).ToList();
    }

    public static void Load(Session session, GameBoard board, LevelInfo level)
    {
        // Settle blocks until the new level's gems have stopped.
        board.LoadLevel(level);
        Settle(session, board);
    }

    public static void Settle(Session session, GameBoard board)
    {
        Settle(session, board, () => true);
    }

    // Every cell that holds gems has held one at rest for a second of game time, and the condition holds.
    static void Settle(Session session, GameBoard board, Func<bool> condition)
    {
        var still = 0;
        // A null Level counts as not at rest, and non-container cells are skipped.
        Func<bool> atRest = () => board.Level != null
            && Squares(board).All(c => !board.GetCell(c.x, c.y).Data.IsContainer || board.GetGem(c.x, c.y)?.IsStable == true);
        // still counts consecutive polls at rest and drops to 0 on any motion, so 30 in a row are
        // needed. Because of the &&, the condition is only evaluated once that count is reached.
        Assert.True(session.WaitUntil(() => (atRest() ? ++still : still = 0) >= 30 && condition()), "The board does not come to rest");
    }

    public static IEnumerable<(int x, int y)> Squares(GameBoard board)
    {
        // x is outer and y inner, so squares come column by column, and tests comparing lists rely
        // on this order.
        return from x in Enumerable.Range(0, board.BoardSize.x) from y in Enumerable.Range(0, board.BoardSize.y) select (x, y);
    }

    public static void EndWindowShown(Session session)
    {
        // Waits for the opened stage, not just for the window to exist.
        Assert.True(session.WaitUntil(() => UnityEngine.Object.FindObjectOfType<Match3GameEndWindow>()?.Stage == BaseWindow.ShowStage.Opened));
    }

    // From the gems' centres, or the given world units below them.
    public static void Drag(Session session, Gem from, Gem to, float below = 0f)
    {
        // below is subtracted from world y before projecting through the board camera, so 0.6
        // presses that many units under the centre.
        Vector3 a = OnScreen(from, below), b = OnScreen(to, below);
        session.Game.Press(a.x, a.y);
        session.Game.Move(b.x, b.y);
        session.Game.Release(b.x, b.y);
    }

    public static void Tap(Session session, Gem gem)
    {
        var a = OnScreen(gem);
        session.Game.Press(a.x, a.y);
        session.Game.Release(a.x, a.y);
    }

    static Vector3 OnScreen(Gem gem, float below = 0f)
    {
        return GameObject.FindGameObjectWithTag("BoardCamera").GetComponent<Camera>().WorldToScreenPoint(gem.transform.position - new Vector3(0f, below, 0f));
    }

    // Two neighbours the player can swap whose swap makes a line of three (or makes none), on a board at rest:
    // one with no line to make is respawned by the game first.
    public static (Gem, Gem) FindSwap(Session session, GameBoard board, bool makesLine)
    {
        (Gem, Gem) found = (null, null);
        // Swap runs only after 30 still polls, and a null pair keeps the wait going, which gives
        // the game time to respawn a board with no move.
        Settle(session, board, () => (found = Swap(board, makesLine)).Item1 != null);
        return found;
    }

    static (Gem, Gem) Swap(GameBoard board, bool makesLine)
    {
        // Each square is paired with its right and upper neighbour, covering every adjacent pair
        // once.
        foreach (var (x, y, dx, dy) in Squares(board).SelectMany(c => new[] { (c.x, c.y, 1, 0), (c.x, c.y, 0, 1) }))
        {
            Gem a = board.GetGem(x, y), b = board.GetGem(x + dx, y + dy);
            // At reads the board as if a and b had traded places, without moving them.
            GemItem At(int i, int j) => i == x && j == y ? b.Data : i == x + dx && j == y + dy ? a.Data : board.GetGem(i, j)?.Data;
            // Lines are looked for through both swapped squares, and the result must equal
            // makesLine, so false finds a swap that makes no line.
            if (a != null && b != null && a.IsSwappable && b.IsSwappable && (LineThrough(At, x, y) || LineThrough(At, x + dx, y + dy)) == makesLine)
            {
                return (a, b);
            }
        }
        return (null, null);
    }

    public static bool HasLine(GameBoard board)
    {
        // Checks every square of the board as it stands.
        return Squares(board).Any(c => LineThrough((i, j) => board.GetGem(i, j)?.Data, c.x, c.y));
    }

    static bool LineThrough(Func<int, int, GemItem> at, int x, int y)
    {
        var gem = at(x, y);
        int Run(int dx, int dy)
        {
            var n = 0;
            // Counts equal items step by step, compared with ==, so the run stops at the first
            // different item.
            while (at(x + dx * (n + 1), y + dy * (n + 1)) == gem)
            {
                n++;
            }
            return n;
        }
        // Two more in a row or a column make three. For a 1 at (2,1) with 1s at (0,1) and (1,1),
        // Run(-1, 0) is 2.
        return gem != null && gem.IsCombinable && (Run(1, 0) + Run(-1, 0) >= 2 || Run(0, 1) + Run(0, -1) >= 2);
    }
}
