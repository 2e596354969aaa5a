/*
 * Workbench events: a workbench needs a worker, a visitor is released, production finishes, a buy
 * is requested, and workbench data changes. All are raised through InternalCall.
 */
using Characters;
using LastHero.Network.Data;

namespace ExEvent
{
    public class WorkbenchEvents
    {
        public sealed class WorkerRequired : BaseEvent
        {
            public WorkbenchBehaviour Workbench { get; private set; }

            public static void Call(WorkbenchBehaviour workbench)
            {
                InternalCall(new WorkerRequired { Workbench = workbench });
            }
        }

        public sealed class WorkerReleased : BaseEvent
        {
            /// <summary>
            /// The released character is typed as a VisitorBehaviour, not as a general character.
            /// </summary>
            public VisitorBehaviour Character { get; private set; }

            public static void Call(VisitorBehaviour character)
            {
                InternalCall(new WorkerReleased { Character = character });
            }
        }

        /// <summary>
        /// ProductionFinished and DataUpdated carry no fields, so handlers learn only that the
        /// change happened.
        /// </summary>
        public sealed class ProductionFinished : BaseEvent
        {
            public static void Call(WorkbenchBehaviour workbench)
            {
                InternalCall(new ProductionFinished());
            }
        }

        public sealed class RequestBuy : BaseEvent
        {
            public WorkbenchBehaviour Workbench { get; private set; }
            public long Amount { get; private set; }
            /// <summary>
            /// Starts false. A handler sets it through SetProcessed, and because the flag lives on
            /// the event object, any code holding the same instance sees it.
            /// </summary>
            public bool IsProcessed { get; private set; }

            /// <summary>
            /// One-way: once set, the flag cannot be cleared.
            /// </summary>
            public void SetProcessed()
            {
                IsProcessed = true;
            }

            /// <summary>
            /// Builds and raises the event without returning it, so only code that receives the
            /// event can read IsProcessed.
            /// </summary>
            public static void Call(WorkbenchBehaviour workbench, long amount)
            {
                InternalCall(new RequestBuy { Workbench = workbench, Amount = amount });
            }
        }

        public sealed class DataUpdated : BaseEvent
        {
            public static void Call(WorkbenchData data)
            {
                InternalCall(new DataUpdated());
            }
        }
    }
}
