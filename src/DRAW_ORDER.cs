/// <summary>
/// Sorting orders of characters walking in the palace (see PathFinder).
/// Going out: hall -> door (WORKER_IN_ROOM) -> behind the room walls (BEHIND_ROOM) -> hidden in the garden.
/// Room layers they pass between are in DrawOrder.GetOrder(ItemLayer).
/// Negative order means hidden (BaseCharacter.IsHidden).
/// </summary>
public enum DRAW_ORDER
{
    GARDEN = -10,
    BEHIND_ROOM = 10,
    WORKER_IN_ROOM = 45,
    BEHIND_WORKBENCH = 55,
    WORKER_IN_HALL = 70,
    WORKER_IN_HALL_FRONT = 80
}
