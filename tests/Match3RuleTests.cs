/*
 * Checks the match-3 rules beneath the HUD. Boards are drawn with Match3.Level in the game's
 * scene, a gem is dragged or tapped, and Match3.Settle is awaited before the board is read.
 * Unreachable asks for a score of 100000, so the score goal stays open while the boards are
 * checked. The goals test alone runs without a scene, on a GoalsManager fed ScriptableObject items
 * whose Id is set by Item.
 */
using System.Collections.Generic;
using System.Linq;
using LastHero.Start;
using MiriZa.Match3;
using MiriZa.Match3.LevelConfiguration;
using MiriZa.Match3.Scriptable;
using UnityEngine;
using Xunit;

// The rules the board rests on: magic gems and their patterns, negatives and cell effects, the solver, the goals.
public class Match3RuleTests
{
    static readonly GoalInfo Unreachable = new GoalInfo { Type = GoalType.Score, Count = 100000 };

    // The gem 4 at (2,1) dragged up into row 2 makes a line of four, five, or (with the two above) six; in the last, the gem 2
    // there makes a line of four 2s.
    static readonly string[][] Combos =
    {
        new[] { "1 2 1 2 1 2", "3 4 3 4 3 4", "1 2 1 2 1 2", "4 4 3 4 3 4", "1 2 4 2 1 2", "3 4 3 4 3 4" },
        new[] { "1 2 1 2 1 2", "3 4 3 4 3 4", "1 2 1 2 1 2", "4 4 3 4 4 3", "1 2 4 2 1 2", "3 4 3 4 3 4" },
        new[] { "1 2 1 2 1 2", "3 1 4 3 3 4", "1 2 4 2 1 2", "4 4 3 4 3 1", "1 2 4 2 1 2", "3 4 3 4 3 4" },
        new[] { "1 4 1 4 1 4", "3 2 3 2 3 2", "1 4 1 4 1 4", "2 2 3 2 3 2", "1 4 2 4 1 4", "3 2 3 2 3 2" },
    };

    /// <summary>
    /// Each board in Combos is loaded in turn. The magic gem the swap leaves at (2,2) is read and
    /// tapped, and the gems that blow must match its type's pattern around (2,2). For example, on
    /// the fourth board row 2 becomes 2 2 2 2 3 2 after the swap.
    /// </summary>
    [Fact]
    public void FourFiveAndSixInALineMakeALineACrossAndACircleGemOrTheGemsOwnThatBlowTheirPatternsWhenTapped()
    {
        using (var session = new Session())
        {
            // The board's settings give the gem 2 a circle gem for four in a line.
            Content.Get<BoardSettingsItem>("BoardSettings").GemToAccordanceMapping = new[] { new GemToAccordanceMapping
            {
                // The mapping is assigned on the shared content item before the board is entered.
                Gem = Content.Get<GemItem>("GreenGem"),
                Accordance = new CombinationToGemAccordance { ComboCount = 4, GemVariations = new[] { Content.Get<GemItem>("CircleGem") } },
            } };
            var board = Match3.Enter(session);
            var magics = new List<GemItemMagicType>();
            foreach (var rows in Combos)
            {
                Match3.Load(session, board, Match3.Level(10, Unreachable, rows));
                Match3.Drag(session, board.GetGem(2, 1), board.GetGem(2, 2), 0.6f); // pressed near the gem's lower edge
                Match3.Settle(session, board);
                var magic = board.GetGem(2, 2);
                magics.Add(magic.Data.MagicType);

                Match3.Tap(session, magic);
                var blowing = new List<(int x, int y)>();
                // The wait ends once more than one gem is blowing, so the tapped gem blowing alone
                // doesn't count as the pattern. blowing keeps the last snapshot taken.
                Assert.True(session.WaitUntil(() => (blowing = Match3.Squares(board).Where(c => board.GetGem(c.x, c.y)?.IsBlowing() == true).ToList()).Count > 1));
                // HorizontalLine takes row 2 and VerticalLine column 2. Cross5 takes the 5 squares
                // within one row-or-column step of (2,2), and Circle13 the 13 squares within two.
                var pattern = new Dictionary<GemItemMagicType, System.Func<int, int, bool>>
                {
                    { GemItemMagicType.HorizontalLine, (x, y) => y == 2 },
                    { GemItemMagicType.VerticalLine, (x, y) => x == 2 },
                    { GemItemMagicType.Cross5, (x, y) => Mathf.Abs(x - 2) + Mathf.Abs(y - 2) <= 1 },
                    { GemItemMagicType.Circle13, (x, y) => Mathf.Abs(x - 2) + Mathf.Abs(y - 2) <= 2 },
                }[magic.Data.MagicType];
                // Both sides follow Squares order, x outer, so the lists compare as sequences.
                Assert.Equal(Match3.Squares(board).Where(c => pattern(c.x, c.y)), blowing);
                // The swap and the tap each take one move from the level's 10.
                Assert.Equal(8, board.MovesLeft);
                Match3.Settle(session, board);
            }
            // Four in a line gives either line direction, five gives Cross5, and both six and the
            // mapped four 2s give Circle13.
            Assert.Contains(magics[0], new[] { GemItemMagicType.HorizontalLine, GemItemMagicType.VerticalLine });
            Assert.Equal(new[] { GemItemMagicType.Cross5, GemItemMagicType.Circle13, GemItemMagicType.Circle13 }, magics.Skip(1));
        }
    }

    [Fact]
    public void ALineBreaksTheChainsInItAndTheIceNextToItAndClearsItsBusyCellOneCountEach()
    {
        using (var session = new Session())
        {
            var board = Match3.Enter(session);
            // Negative 1 is ice and 3 is chains, as Match3.Level writes them. CellEffect 1 is the
            // busy mark, and Gem 1 counts blown 1s.
            var goals = new[] { (GoalType.Negative, 1), (GoalType.Negative, 3), (GoalType.CellEffect, 1), (GoalType.Gem, 1) };
            // The gem 1 at (2,2) dragged down lines up with the chained 1 and the 1 on the busy cell; ice lies under that one.
            var level = Match3.Level(10, Unreachable, "1 2 1 2 1 2", "3 4 3 4 3 4", "1 2 1 2 1 2", "3 4 1 4 3 4", "1c 1b 3 2 1 2", "3 4i 3 4 3 4");
            // Each goal asks for 10, so a count of 9 shows exactly one was taken.
            level.LevelGoals.AddRange(goals.Select(g => new GoalInfo { Type = g.Item1, SerializedId = g.Item2, Count = 10 }));
            Match3.Load(session, board, level);
            var left = new Dictionary<(GoalType, int), int>();
            // The handler keeps only the latest count per goal kind and id.
            board.Goals.OnGoalUpdated += (type, id, count) => left[(type, id)] = count;

            var chained = board.GetGem(0, 1);
            var iced = board.GetGem(1, 0);
            Match3.Drag(session, board.GetGem(2, 2), board.GetGem(2, 1));
            Match3.Settle(session, board);

            // The chained and iced gems are still the same objects in the same squares: breaking
            // their negative leaves the gem in place.
            Assert.Same(chained, board.GetGem(0, 1));
            Assert.Same(iced, board.GetGem(1, 0));
            Assert.Null(chained.NegativeData);
            Assert.Null(iced.NegativeData);
            Assert.Equal(0, board.GetCell(1, 1).SerializedCellEffectId);
            // Ice, chain and busy cell each drop once, from 10 to 9.
            Assert.Equal(new[] { 9, 9, 9 }, goals.Take(3).Select(g => left[g]));
            // The gem goal is checked only as at most 8, not as an exact count.
            Assert.True(left[(GoalType.Gem, 1)] <= 8);
        }
    }

    [Fact]
    public void TheSolverFindsTheOnlyMoveAndALockedBoardRespawnsItsGems()
    {
        using (var session = new Session())
        {
            var board = Match3.Enter(session);
            var solver = board.GetComponent<GameBoardSolver>();
            // Rows alternate 1 2 and 3 4, so no single swap lines three gems up.
            var locked = new[] { "1 2 1 2 1 2", "3 4 3 4 3 4", "1 2 1 2 1 2", "3 4 3 4 3 4", "1 2 1 2 1 2", "3 4 3 4 3 4" };
            var noMore = 0;
            board.OnNoMoreCombinations += () => noMore++;

            // Only the 1 at (1,0) swapped up completes row 1.
            Match3.Load(session, board, Match3.Level(10, Unreachable, locked.Take(5).Append("3 1 3 4 3 4").ToArray()));
            Assert.True(session.WaitUntil(solver.IsFinished));
            var pair = solver.GetRandomPair();
            // The solver's pair must be exactly the gem at (1,0) and the gem above it, in that
            // order.
            Assert.Equal((board.GetGem(1, 0), board.GetGem(1, 1)), (pair.Key, pair.Value));

            Match3.Load(session, board, Match3.Level(10, Unreachable, locked));
            var before = Ids(board);
            // Loading the locked board must fire OnNoMoreCombinations once. The gems are then
            // respawned, so the id string captured right after loading must change.
            Assert.True(session.WaitUntil(() => noMore == 1));
            Assert.Equal(0, solver.GetPairCount());
            Assert.True(session.WaitUntil(() => Ids(board) != before));
            Match3.Settle(session, board);
            Assert.False(Match3.HasLine(board));
            // The respawn costs no move.
            Assert.Equal(10, board.MovesLeft);
        }
    }

    /// <summary>
    /// The gem ids in Squares order, with empty squares as blanks, so a respawn shows as a changed
    /// string.
    /// </summary>
    static string Ids(GameBoard board)
    {
        return string.Join(" ", Match3.Squares(board).Select(c => board.GetGem(c.x, c.y)?.Data.Id));
    }

    /// <summary>
    /// Only calls that hit a goal report: gem 1 and negative 1 have no goal. Score 150 against 100
    /// reports 0. The gem goal runs 3, 2, then 0 after the call counting 2, and only then are all
    /// goals finished.
    /// </summary>
    [Fact]
    public void GoalsCountDownByKindAndIdToZeroAndAreFinishedWhenAllAreZero()
    {
        var goals = new GoalsManager();
        var updates = new List<string>();
        goals.OnGoalUpdated = (type, id, count) => updates.Add(type + " " + id + " " + count);
        goals.LoadGoals(new List<GoalInfo>
        {
            new GoalInfo { Type = GoalType.Gem, SerializedId = 2, Count = 3 },
            new GoalInfo { Type = GoalType.CellEffect, SerializedId = 1, Count = 1 },
            new GoalInfo { Type = GoalType.Negative, SerializedId = 3, Count = 1 },
            new GoalInfo { Type = GoalType.Score, Count = 100 },
        });

        goals.DoCountGem(Item<GemItem>(2));
        goals.DoCountGem(Item<GemItem>(1));
        goals.DoCountNegative(Item<NegativeEffectItem>(1), 1);
        goals.DoCountCell(Item<CellEffectItem>(1), 1);
        goals.DoCountNegative(Item<NegativeEffectItem>(3), 1);
        goals.DoCountScore(150);
        Assert.False(goals.GoalsFinished());
        goals.DoCountGem(Item<GemItem>(2), 2);

        Assert.True(goals.GoalsFinished());
        Assert.Equal(new[] { "Gem 2 2", "CellEffect 1 0", "Negative 3 0", "Score 0 0", "Gem 2 0" }, updates);
    }

    static T Item<T>(int id) where T : ScriptableObject
    {
        // Builds a bare ScriptableObject and writes its public Id field by reflection, which lets
        // the goals match items by id.
        var item = ScriptableObject.CreateInstance<T>();
        typeof(T).GetField("Id").SetValue(item, id);
        return item;
    }
}
