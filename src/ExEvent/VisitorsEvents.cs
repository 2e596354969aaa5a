/*
 * Raised for a purchase from a workbench, naming the workbench by its string id and the amount as
 * a long.
 */
namespace ExEvent
{
    public class VisitorsEvents
    {
        public sealed class BuyFromWorkbench : BaseEvent
        {
            public string WorkbenchId { get; private set; }
            public long Amount { get; private set; }

            public static void Call(string workbenchId, long amount)
            {
                InternalCall(new BuyFromWorkbench { WorkbenchId = workbenchId, Amount = amount });
            }
        }
    }
}
