/// <summary>
/// What a quest asks for; the lower-case name makes its translation keys (quest.&lt;name&gt;.name/.desc)
/// </summary>
public enum QuestType
{
    BuyDecorationId,
    BuyDecorationAny,
    CompleteMissionEnemy,
    CompleteMissionAny,
    TrainWarrior,
    TrainAny,
    SellToVisitorResource,
    SellToVisitorAny,
    CraftResource,
    CraftAny
}
