using System.Collections.Generic;

[System.Serializable]
public class RoomResource : BaseResource {
    /// <summary>
    /// Дополнительные занятые клетки
    /// </summary>
    public List<IVector2> additionalBusyCells;

    /// <summary>
    /// Тип комнаты (то, что можно на нее ставить)
    /// </summary>
    public int roomType;

    /// <summary>
    /// Открыта всегда?
    /// </summary>
    public bool alwaysEnabled;
    
    /// <summary>
    /// Серверная версия для комнат
    /// </summary>
    /// <param name="room"></param>
    public RoomResource(UniqueRoomItem room) : base(room) {
        additionalBusyCells = room.AdditionalBusyCells;
        // Stored as the enum's integer, so renumbering RoomType changes the meaning of saved
        // values.
        roomType = (int)room.RoomType;
        alwaysEnabled = room.AlwaysEnabled;
    }
}
