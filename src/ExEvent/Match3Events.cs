/*
 * Events of a match-3 game, from board loading and build through moves, score and goal updates to
 * the game's end and its finish sequence. Each event's data can be set only inside its static Call
 * helper, because the setters are private. All of them are raised through InternalCall.
 */
using MiriZa.Match3;
using MiriZa.Match3.LevelConfiguration;

namespace ExEvent
{
    public class Match3Events
    {
        public sealed class BoardStartLoading : BaseEvent
        {
            /// <summary>
            /// The board whose loading is starting, handed to handlers as the IBoard that was
            /// passed in.
            /// </summary>
            public IBoard Board { get; private set; }

            public static void Call(IBoard board)
            {
                InternalCall(new BoardStartLoading { Board = board });
            }
        }

        public sealed class BoardBuildFinish : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new BoardBuildFinish());
            }
        }

        public sealed class GameEnd : BaseEvent
        {
            public IBoard Board { get; private set; }
            /// <summary>
            /// True for a win, false otherwise, carried alongside the board that ended.
            /// </summary>
            public bool IsWin { get; private set; }

            public static void Call(IBoard board, bool isWin, int stars, long score)
            {
                InternalCall(new GameEnd { Board = board, IsWin = isWin });
            }
        }

        /// <summary>
        /// GameFinishStarted and GameFinishEnded carry no data, so handlers react only to their
        /// type.
        /// </summary>
        public sealed class GameFinishStarted : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new GameFinishStarted());
            }
        }

        public sealed class GameFinishEnded : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new GameFinishEnded());
            }
        }

        public sealed class MovesCountChanged : BaseEvent
        {
            /// <summary>
            /// The moves count as passed in, not the difference from the previous count.
            /// </summary>
            public int MovesCount { get; private set; }

            public static void Call(int movesCount)
            {
                InternalCall(new MovesCountChanged { MovesCount = movesCount });
            }
        }

        public sealed class NoMoreCombinations : BaseEvent
        {
            /// <summary>
            /// The board on which no combinations remain.
            /// </summary>
            public IBoard Board { get; private set; }

            public static void Call(IBoard board)
            {
                InternalCall(new NoMoreCombinations { Board = board });
            }
        }

        public sealed class ScoreChanged : BaseEvent
        {
            /// <summary>
            /// Held as a long, so a score beyond the int range still fits.
            /// </summary>
            public long Score { get; private set; }

            public static void Call(long score)
            {
                InternalCall(new ScoreChanged { Score = score });
            }
        }

        public sealed class GoalUpdated : BaseEvent
        {
            public GoalType Type { get; private set; }
            /// <summary>
            /// Type, SerializedId and Count are stored exactly as passed to Call.
            /// </summary>
            public int SerializedId { get; private set; }
            public int Count { get; private set; }

            public static void Call(GoalType type, int serializedId, int count)
            {
                InternalCall(new GoalUpdated { Type = type, SerializedId = serializedId, Count = count });
            }
        }
    }
}
