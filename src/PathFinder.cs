/*
 * Builds queues of PathNode waypoints that move characters around a palace of grid rooms. The
 * paths cover wandering inside a room or a row of joined rooms, leaving through the nearest door,
 * coming out of a door, crossing hidden to another room, and reaching a workbench. Room data comes
 * from RescanAllRooms, which event handlers run after the palace is built or edited. It fills two
 * lookups, one by room id and one by grid cell, that the path methods read. Path methods first
 * check IsReady and return an empty queue while no scan has run or an edit is in progress.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using ExEvent;
using Characters;

public class PathFinder : Singleton<PathFinder>
{
    /// <summary>
    /// One scanned room: its id, the grid cells it occupies, and the doors fetched from its first
    /// cell. The same instance is shared by all of its cells in roomCoordMap.
    /// </summary>
    private class RoomNode
    {
        public string id;
        public List<IVector2> pos;
        public List<DoorBehaviour> doors;
    }
    
    public PalaceSettingsItem Settings;
    
    private bool isReady;
    private bool isEditing;

    /// <summary>
    /// Multiplied by the number of joined cells in GetPathInAdjacentRooms to give the bounds of its
    /// point count; the max is exclusive there because the int overload of Random.Range is used.
    /// </summary>
    [Range(1, 10)]
    public int AdjacentPathPerRoomMin = 2;
    [Range(2, 10)]
    public int AdjacentPathPerRoomMax = 3;

    /// <summary>
    /// Filled only by RescanAllRooms. roomIdMap is keyed by room id and roomCoordMap by each
    /// occupied cell, so a room covering three cells appears three times in roomCoordMap.
    /// </summary>
    private Dictionary<string, RoomNode> roomIdMap = new Dictionary<string, RoomNode>();
    private Dictionary<IVector2, RoomNode> roomCoordMap = new Dictionary<IVector2, RoomNode>();

    /// <summary>
    /// Snapshot of the roomIdMap keys taken at scan time, so GetRandomRoomWithDoorsExcept can pick
    /// an id by index.
    /// </summary>
    private string[] randomRoomIdsAccessor = new string[0];

    /// <summary>
    /// False before the first scan, and between an edit start event and the next finish or rescan.
    /// It reads through Instance, so the singleton must exist.
    /// </summary>
    public static bool IsReady
    {
        get { return Instance.isReady && !Instance.isEditing; }
    }

    /// <summary>
    /// Returns 2 or 3 plain points on the floor of the character's room, because Random.Range with
    /// ints excludes the upper bound. The character only walks between them; no layer or visibility
    /// changes.
    /// </summary>
    public Queue<PathNode> GetPathInCurrentRoom(BaseCharacter character)
    {
        Queue<PathNode> path = new Queue<PathNode>();
        if (!IsReady)
        {
            return path;
        }

        RoomBehaviour room = PalaceBehaviour.Instance.FindRoomByWorldCoordinates(character.transform.position);
        if (room == null)
        {
            Debug.LogWarning("Current room not found for character: " + character);
            return path;
        }

        // random point in room f.e. two-three nodes (multiple random in range)
        int pointsCountInRoom = UnityEngine.Random.Range(2, 4);
        // The start sits at the room center minus RoomSize.x / 2.2, just inside the left wall;
        // with RoomSize.x 10 that is about 4.55 left of center. Each point then moves right by up
        // to 0.7 of RoomSizeOuter.x.
        Vector3 leftPoint = new Vector3(room.transform.position.x - Settings.RoomSize.x / 2.2f, room.GetFloor(), 0);
        float roomToRoomWidth = Settings.RoomSizeOuter.x * 0.7f;
        for (int i = 0; i < pointsCountInRoom; i++)
        {
            Vector3 point = leftPoint;
            point.x += UnityEngine.Random.Range(0, roomToRoomWidth);
            
            PathNode node = new PathNode(point);
            path.Enqueue(node);
        }
        return path;
    }

    /// <summary>
    /// Wanders across the whole horizontal run of occupied cells around the character's room, from
    /// the left edge of the leftmost cell to the right edge of the rightmost. The point count
    /// scales with the cell count: with the defaults 2 and 3 and three cells, Random.Range(6, 9)
    /// gives 6, 7 or 8 points.
    /// </summary>
    public Queue<PathNode> GetPathInAdjacentRooms(BaseCharacter character)
    {
        Queue<PathNode> path = new Queue<PathNode>();
        if (!IsReady)
        {
            return path;
        }

        RoomBehaviour room = PalaceBehaviour.Instance.FindRoomByWorldCoordinates(character.transform.position);
        if (room == null)
        {
            Debug.LogWarning("Current room not found for character: " + character);
            return path;
        }
        List<IVector2> adjacentCells = GetAdjacentRoomCells(room.Cell);
        RoomBehaviour leftRoom = null, rightRoom = null;
        // The cell list always holds the room's own cell, so the loop body runs at least once; it
        // keeps the rooms with the smallest and largest x.
        foreach (IVector2 adjacentCell in adjacentCells)
        {
            RoomBehaviour adjacentRoom = PalaceBehaviour.Instance.GetRoomBehaviour(adjacentCell);
            if (leftRoom == null || leftRoom.Cell.x > adjacentRoom.Cell.x)
            {
                leftRoom = adjacentRoom;
            }
            if (rightRoom == null || rightRoom.Cell.x < adjacentRoom.Cell.x)
            {
                rightRoom = adjacentRoom;
            }
        }

        int pointsCountInRoom = UnityEngine.Random.Range(AdjacentPathPerRoomMin * adjacentCells.Count, AdjacentPathPerRoomMax * adjacentCells.Count);
        Vector3 leftPoint = new Vector3(leftRoom.transform.position.x - Settings.RoomSize.x / 2.2f, leftRoom.GetFloor(), 0);
        Vector3 rightPoint = new Vector3(rightRoom.transform.position.x + Settings.RoomSize.x / 2.2f, rightRoom.GetFloor(), 0);
        for (int i = 0; i < pointsCountInRoom; i++)
        {
            // Only x is randomized, so every point keeps the floor height of the leftmost room.
            Vector3 point = leftPoint;
            point.x = UnityEngine.Random.Range(leftPoint.x, rightPoint.x);

            PathNode node = new PathNode(point);
            path.Enqueue(node);
        }
        return path;
    }

    /// <summary>
    /// Walks an unhidden character out through the nearest door in its row and hides it there
    /// without removing it. An already hidden character gets an empty queue and a warning. If the
    /// room or a door can't be found, the queue holds a single destroy node at the current
    /// position, so the character is removed instead of standing stuck.
    /// </summary>
    public Queue<PathNode> GetNearestDoorPath(BaseCharacter character)
    {
        Queue<PathNode> path = new Queue<PathNode>();
        if (!IsReady)
        {
            return path;
        }

        RoomBehaviour room = PalaceBehaviour.Instance.FindRoomByWorldCoordinates(character.transform.position);
        if (!character.IsHidden)
        {
            if (room == null)
            {
                Debug.LogWarning("Current room not found for character: " + character);
                path.Enqueue(new PathNodeDestroy(character.transform.position));
                return path;
            }

            DoorBehaviour nearestDoor = GetNearestDoor(character.transform.position, room.Cell);
            if (nearestDoor == null)
            {
                Debug.LogWarning("Character " + character + " is locked, no escape doors found");
                path.Enqueue(new PathNodeDestroy(character.transform.position));
                return path;
            }

            // Exit order: stand at the wait point, switch to the in-room layer at the outer point,
            // switch behind the room at the inner point, then hide at the hide point. Each switch
            // happens when its point is reached.
            path.Enqueue(new PathNode(nearestDoor.GetPointWait()));
            path.Enqueue(new PathNodeSwitch(nearestDoor.GetPointSwitchOuter(), (int) DRAW_ORDER.WORKER_IN_ROOM));
            path.Enqueue(new PathNodeSwitch(nearestDoor.GetPointSwitchInner(), (int) DRAW_ORDER.BEHIND_ROOM));
            path.Enqueue(new PathNodeHide(nearestDoor.GetPointHide(), true));
        }
        else
        {
            Debug.LogWarning("Character " + character + " is hidden, can't find path to door");
        }

        return path;
    }

    /// <summary>
    /// Like GetNearestDoorPath, but it ends with a destroy node, so the character walks out and is
    /// removed. A hidden character is put on the garden layer and destroyed where it stands,
    /// without walking.
    /// </summary>
    public Queue<PathNode> GetDisappearPath(BaseCharacter character)
    {
        Queue<PathNode> path = new Queue<PathNode>();
        if (!IsReady)
        {
            return path;
        }

        if (character.IsHidden)
        {
            character.SetDrawOrder((int)DRAW_ORDER.GARDEN);
            character.Hide((int)DRAW_ORDER.GARDEN);
            path.Enqueue(new PathNodeDestroy(character.transform.position));
            return path;
        }

        RoomBehaviour room = PalaceBehaviour.Instance.FindRoomByWorldCoordinates(character.transform.position);
        if (room == null)
        {
            Debug.LogError("Current room not found for character: " + character);
            path.Enqueue(new PathNodeDestroy(character.transform.position));
            return path;
        }

        // GetNearestDoor reads roomCoordMap with the indexer, which throws KeyNotFoundException
        // for a cell missing from the last scan, so this case takes the destroy fallback instead.
        if (!roomCoordMap.ContainsKey(room.Cell))
        {
            Debug.LogError("Current room not in the roomCoordMap, character: " + character);
            path.Enqueue(new PathNodeDestroy(character.transform.position));
            return path;
        }

        DoorBehaviour nearestDoor = GetNearestDoor(character.transform.position, room.Cell);
        if (nearestDoor == null)
        {
            Debug.LogWarning("Character " + character + " is locked, no escape doors found");
            path.Enqueue(new PathNodeDestroy(character.transform.position));
            return path;
        }

        path.Enqueue(new PathNode(nearestDoor.GetPointWait()));
        path.Enqueue(new PathNodeSwitch(nearestDoor.GetPointSwitchOuter(), (int) DRAW_ORDER.WORKER_IN_ROOM));
        path.Enqueue(new PathNodeSwitch(nearestDoor.GetPointSwitchInner(), (int) DRAW_ORDER.BEHIND_ROOM));
        path.Enqueue(new PathNodeHide(nearestDoor.GetPointHide(), true));
        // This sits at the same point as the hide node. Once the character is hidden there, the
        // next tick finds it already in place and removes it.
        path.Enqueue(new PathNodeDestroy(nearestDoor.GetPointHide()));
        return path;
    }

    /// <summary>
    /// Brings a worker or visitor to a workbench. A character outside any scanned room, or already
    /// hidden, counts as being in the garden: it is hidden and then teleported to a random door of
    /// the workbench room. A character in another room first leaves through its nearest door; one
    /// already in the workbench room skips the exit. The workbench must stand in a scanned room,
    /// because roomIdMap is indexed with its room id.
    /// </summary>
    public Queue<PathNode> GetPathToWorkbench(VisitorBehaviour character, WorkbenchBehaviour workbench)
    {
        Queue<PathNode> path = new Queue<PathNode>();
        if (!IsReady)
        {
            return path;
        }

        RoomBehaviour characterRoom = PalaceBehaviour.Instance.FindRoomByWorldCoordinates(character.transform.position);
        RoomBehaviour workbenchRoom = PalaceBehaviour.Instance.FindRoomByWorldCoordinates(workbench.transform.position);
        
        // A room missing from roomIdMap counts as garden. The short-circuit keeps characterRoom.Id
        // from being read when no room was found.
        bool characterInGarden = characterRoom == null || !roomIdMap.ContainsKey(characterRoom.Id);
        if (characterInGarden || character.IsHidden)
        {
            character.SetDrawOrder((int)DRAW_ORDER.BEHIND_ROOM);
            character.Hide((int)DRAW_ORDER.GARDEN);
            characterInGarden = true;
        }
        else
        {
            // With no exit door in the row the character can't walk out, so it is hidden and
            // handled like a garden character.
            DoorBehaviour nearestDoor = GetNearestDoor(character.transform.position, characterRoom.Cell);
            if (nearestDoor == null)
            {
                character.SetDrawOrder((int)DRAW_ORDER.BEHIND_ROOM);
                character.Hide((int)DRAW_ORDER.GARDEN);
                characterInGarden = true;
            }
            else if (characterRoom.Id != workbenchRoom.Id)
            {
                path.Enqueue(new PathNode(nearestDoor.GetPointWait()));
                path.Enqueue(new PathNodeSwitch(nearestDoor.GetPointSwitchOuter(), (int)DRAW_ORDER.WORKER_IN_ROOM));
                path.Enqueue(new PathNodeSwitch(nearestDoor.GetPointSwitchInner(), (int) DRAW_ORDER.BEHIND_ROOM));
                path.Enqueue(new PathNodeHide(nearestDoor.GetPointHide(), true));
            }
        }

        List<DoorBehaviour> doors = roomIdMap[workbenchRoom.Id].doors;
        if (doors.Count == 0)
        {
            Debug.LogWarning("Character " + character + " is locked, wokbench room have no doors");
            return path;
        }

        // One door of the workbench room is picked uniformly; the int Random.Range never returns
        // doors.Count.
        int doorIndex = UnityEngine.Random.Range(0, doors.Count);
        DoorBehaviour door = doors[doorIndex];
        if (characterInGarden)
        {
            // Garden characters fade to the door's hide point instead of walking across the map.
            path.Enqueue(new PathNodeTeleport(door.GetPointHide()));
        }
        else if (character.IsHidden)
        {
            character.transform.position = door.GetPointHide();
        }
        // Entry mirrors the exit: unhide at the hide point at four times speed, switch to the
        // in-room layer at the inner point, then to the hall layer at the outer point, and stand
        // at the wait point.
        path.Enqueue(new PathNodeHide(door.GetPointHide(), false) { VelocityMultiplier = 4 });
        path.Enqueue(new PathNodeSwitch(door.GetPointSwitchInner(), (int)DRAW_ORDER.WORKER_IN_ROOM));
        path.Enqueue(new PathNodeSwitch(door.GetPointSwitchOuter(), (int)DRAW_ORDER.WORKER_IN_HALL));
        path.Enqueue(new PathNode(door.GetPointWait()));
        // Workers move behind the workbench and go to its work point; visitors go to the buy point
        // chosen for their VisitorId.
        if (character.IsWorker)
        {
            path.Enqueue(new PathNodeSwitch(workbench.GetPointSwitch(), (int)DRAW_ORDER.BEHIND_WORKBENCH));
            path.Enqueue(new PathNode(workbench.GetPointWork()));
        }
        else
        {
            path.Enqueue(new PathNode(workbench.GetPointBuy(character.VisitorId)));
        }
        return path;
    }

    /// <summary>
    /// Moves the character, hidden, from its room to a door of another random room that has doors.
    /// It waits 1 to 2 seconds at each wait point. Between the two hide points it travels in a
    /// straight line at four times speed while hidden. On arrival a coin flip picks one of two hall
    /// layers.
    /// </summary>
    public Queue<PathNode> GetPathToRandomRoom(BaseCharacter character)
    {
        Queue<PathNode> path = new Queue<PathNode>();
        if (!IsReady)
        {
            return path;
        }

        RoomBehaviour room = PalaceBehaviour.Instance.FindRoomByWorldCoordinates(character.transform.position);
        if (room == null)
        {
            Debug.LogWarning("Current room not found for character: " + character);
            return path; // say that we didnt found path so he just stay where he is forever
        }

        DoorBehaviour nearestDoor = GetNearestDoor(character.transform.position, room.Cell);
        if (nearestDoor == null)
        {
            Debug.LogWarning("Character " + character + " is locked, no escape doors found");
            return path;
        }

        // After 30 misses this returns the last drawn id, which may be the current room or one
        // with no doors; the door count check below covers the door-less case.
        string anotherRoomId = GetRandomRoomWithDoorsExcept(room.Id);
        List<DoorBehaviour> doors = roomIdMap[anotherRoomId].doors;
        if (doors.Count == 0)
        {
            Debug.LogWarning("Character " + character + " is locked, no rooms with doors found");
            return path;
        }

        int doorIndex = UnityEngine.Random.Range(0, doors.Count);
        DoorBehaviour door = doors[doorIndex];
        path.Enqueue(new PathNodeWait(nearestDoor.GetPointWait(), UnityEngine.Random.Range(1f, 2f)));
        path.Enqueue(new PathNodeSwitch(nearestDoor.GetPointSwitchOuter(), (int)DRAW_ORDER.WORKER_IN_ROOM));
        path.Enqueue(new PathNodeSwitch(nearestDoor.GetPointSwitchInner(), (int)DRAW_ORDER.BEHIND_ROOM));
        path.Enqueue(new PathNodeHide(nearestDoor.GetPointHide(), true));
        path.Enqueue(new PathNodeHide(door.GetPointHide(), false) { VelocityMultiplier = 4 });
        path.Enqueue(new PathNodeSwitch(door.GetPointSwitchInner(), (int)DRAW_ORDER.WORKER_IN_ROOM));
        // Random.Range(0, 2) yields 0 or 1, an even split between WORKER_IN_HALL and
        // WORKER_IN_HALL_FRONT.
        int isLeft = UnityEngine.Random.Range(0, 2);
        DRAW_ORDER coinSwitch = isLeft == 0 ? DRAW_ORDER.WORKER_IN_HALL : DRAW_ORDER.WORKER_IN_HALL_FRONT;
        path.Enqueue(new PathNodeSwitch(door.GetPointSwitchOuter(), (int)coinSwitch));
        path.Enqueue(new PathNodeWait(door.GetPointWait(), UnityEngine.Random.Range(1f, 2f)));
        return path;
    }

    /// <summary>
    /// Gathers the doors of each cell in the horizontal run around currentRoomCell and returns the
    /// one closest to toPoint, or null when the run has no doors. A room spanning several cells
    /// adds its doors once per cell; the duplicates don't change the result. Every cell of the run
    /// must be in roomCoordMap.
    /// </summary>
    private DoorBehaviour GetNearestDoor(Vector3 toPoint, IVector2 currentRoomCell)
    {
        List<DoorBehaviour> doors = new List<DoorBehaviour>();
        List<IVector2> adjacentCells = GetAdjacentRoomCells(currentRoomCell);
        foreach (IVector2 adjacentCell in adjacentCells)
        {
            doors.AddRange(roomCoordMap[adjacentCell].doors);
        }
        if (doors.Count == 0)
        {
            return null;
        }

        // NaN marks "no door yet", so the first door is always taken. A later door must be
        // strictly closer, so ties keep the earlier one.
        float nearestDistance = float.NaN;
        DoorBehaviour nearestDoor = null;
        foreach (DoorBehaviour door in doors)
        {
            float distanceToDoor = Vector3.Distance(door.transform.position, toPoint);
            if (float.IsNaN(nearestDistance) || nearestDistance > distanceToDoor)
            {
                nearestDistance = distanceToDoor;
                nearestDoor = door;
            }
        }

        return nearestDoor;
    }

    /// <summary>
    /// Returns the start cell, then the occupied cells to its left (nearest first), then those to
    /// its right. Each side stops at the first free cell and looks at most 9 cells away. Cells of
    /// any room count, so joined rooms form one run. Example: start (5,2) with (3,2), (4,2) and
    /// (6,2) occupied gives (5,2), (4,2), (3,2), (6,2).
    /// </summary>
    private List<IVector2> GetAdjacentRoomCells(IVector2 currentRoomCell)
    {
        List<IVector2> path = new List<IVector2>() { currentRoomCell };
        for (var i = 1; i < 10; i++)
        {
            IVector2 potentialCell = new IVector2(currentRoomCell.x - i, currentRoomCell.y);
            if (roomCoordMap.ContainsKey(potentialCell))
            {
                path.Add(potentialCell);
            }
            else
            {
                break;
            }
        }
        for (var i = 1; i < 10; i++)
        {
            IVector2 potentialCell = new IVector2(currentRoomCell.x + i, currentRoomCell.y);
            if (roomCoordMap.ContainsKey(potentialCell))
            {
                path.Add(potentialCell);
            }
            else
            {
                break;
            }
        }
        return path;
    }

    /// <summary>
    /// Draws up to 30 random room ids and returns the first that is not currentId and has at least
    /// one door. It returns null only when no rooms were scanned.
    /// </summary>
    private string GetRandomRoomWithDoorsExcept(string currentId)
    {
        if (randomRoomIdsAccessor.Length == 0)
        {
            return null;
        }

        int tryCount = 0;
        string randomId;
        do
        {
            randomId = randomRoomIdsAccessor[UnityEngine.Random.Range(0, randomRoomIdsAccessor.Length)];
            if (randomId != currentId && roomIdMap[randomId].doors.Count > 0)
            {
                return randomId;
            }
            tryCount++;
        }
        while (tryCount < 30);
        return randomId;
    }

    /// <summary>
    /// Picks a room through GetRandomRoomWithDoorsExcept and returns a random floor point of the
    /// room at its first cell, or Vector3.zero when no rooms were scanned. It does not check
    /// IsReady, so during an edit it reads the last scan.
    /// </summary>
    public Vector3 FindFreeRoomPoint()
    {
        string anotherRoomId = GetRandomRoomWithDoorsExcept(string.Empty);
        if (anotherRoomId == null)
        {
            return Vector3.zero;
        }
        List<IVector2> roomCoords = roomIdMap[anotherRoomId].pos;
        RoomBehaviour room = PalaceBehaviour.Instance.GetRoomBehaviour(roomCoords[0]);
        Vector3 point = room.GetRandomPointOnFloor();
        return point;
    }

    /// <summary>
    /// Makes the character come out of the nearest door in its row. It is first forced behind the
    /// room and hidden. If hidden, it is then placed at the door's hide point so the first node
    /// starts there, and the entry sequence follows with a random hall layer.
    /// </summary>
    public Queue<PathNode> GetAppearPath(BaseCharacter character)
    {
        Queue<PathNode> path = new Queue<PathNode>();
        if (!IsReady)
        {
            return path;
        }

        RoomBehaviour room = PalaceBehaviour.Instance.FindRoomByWorldCoordinates(character.transform.position);
        if (room == null)
        {
            Debug.LogWarning("Character " + character + " is locked, no doors for appearing");
            return path;
        }
        character.SetDrawOrder((int)DRAW_ORDER.BEHIND_ROOM);
        character.Hide((int)DRAW_ORDER.GARDEN);

        DoorBehaviour nearestDoor = GetNearestDoor(character.transform.position, room.Cell);
        if (nearestDoor == null)
        {
            Debug.LogWarning("Character " + character + " is locked, no escape doors found");
            return path;
        }

        if (character.IsHidden)
        {
            character.transform.position = nearestDoor.GetPointHide();
        }
        path.Enqueue(new PathNodeHide(nearestDoor.GetPointHide(), false) { VelocityMultiplier = 4 });
        path.Enqueue(new PathNodeSwitch(nearestDoor.GetPointSwitchInner(), (int)DRAW_ORDER.WORKER_IN_ROOM));
        int isLeft = UnityEngine.Random.Range(0, 2);
        DRAW_ORDER coinSwitch = isLeft == 0 ? DRAW_ORDER.WORKER_IN_HALL : DRAW_ORDER.WORKER_IN_HALL_FRONT;
        path.Enqueue(new PathNodeSwitch(nearestDoor.GetPointSwitchOuter(), (int)coinSwitch));
        path.Enqueue(new PathNode(nearestDoor.GetPointWait()));
        return path;
    }

    /// <summary>
    /// Rebuilds both lookups from the palace's occupied cells, including additional room cells, and
    /// marks the finder ready and not editing. Doors are read once per room, from its first cell.
    /// Dictionary.Add throws ArgumentException on a repeated id or on a cell listed twice, so room
    /// ids and cells must be unique.
    /// </summary>
    [ExEventHandler(typeof(PalaceEditorEvents.PalaceBuilded))]
    [ExEventHandler(typeof(PalaceEditorEvents.LayoutChanged))]
    [ExEventHandler(typeof(RoomEditorEvents.FinishEdit))]
    void RescanAllRooms(BaseEvent e)
    {
        roomIdMap.Clear();
        roomCoordMap.Clear();

        var allBusyCells = Palace.GetAllBusyCells(withAdditionalRoomCells: true);
        foreach (KeyValuePair<string, List<IVector2>> pair in allBusyCells)
        {
            string id = pair.Key;
            List<IVector2> pos = pair.Value;
            List<DoorBehaviour> doors = PalaceBehaviour.Instance.GetRoomDoors(pos[0]);
            var node = new RoomNode()
            {
                id = id,
                pos = pos,
                doors = doors
            };

            roomIdMap.Add(id, node);
            foreach (IVector2 coord in pos)
            {
                roomCoordMap.Add(coord, node);
            }
        }
        // Refreshed after the maps are filled, so random picks only see ids from this scan.
        randomRoomIdsAccessor = roomIdMap.Keys.ToArray();
        isReady = true;
        isEditing = false;
    }

    /// <summary>
    /// Blocks path queries through IsReady until a finish or rescan event; in the meantime they
    /// return empty queues.
    /// </summary>
    [ExEventHandler(typeof(RoomEditorEvents.StartEdit))]
    [ExEventHandler(typeof(PalaceEditorEvents.StartEdit))]
    void EditStarted(BaseEvent e)
    {
        isEditing = true;
    }

    /// <summary>
    /// Clears the flag without rescanning, so paths keep using the rooms from the last scan.
    /// </summary>
    [ExEventHandler(typeof(PalaceEditorEvents.FinishEdit))]
    void PalaceEditFinished(BaseEvent e)
    {
        isEditing = false;
    }
}
