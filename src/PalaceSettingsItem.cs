using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PalaceSettingsItem : IdentifiableScriptable
{
    /// <summary>
    /// Default Room Setting is a serializable class storing room params(position, unique id and decorations)
    /// for initial room spawning after palace creation
    /// </summary>
    [Serializable]
    public class DefaultRoomSetting
    {
        public Vector2 position;
        public UniqueRoomItem uniqueId;
        public WorkbenchItem workbenchId;
        public List<DefaultDecorSetting> decorations; 
    }
    
    /// <summary>
    /// Default Decor Setting is a serializable class storing decor params(position, id)
    /// for initial room decorations spawning after palace creation
    /// </summary>
    [Serializable]
    public class DefaultDecorSetting
    {
        /// <summary>
        ///  position is computing last position from base RoomGridStartPoint + Cell position on room
        /// </summary>
        public IVector2 position;
        public DecorItem decorationId;
    }
    /// <summary>
    /// The grid area is RoomSize minus both margins; GetGridStartPoint and GetCellSize derive from
    /// these.
    /// </summary>
    public Vector2 RoomSize;
    public Vector2 RoomSizeOuter;
    public Vector2 RoomGridBottomLeftMargin;
    public Vector2 RoomGridTopRightMargin;

    [Range(0.5f,2f)]
    public float PartitionHeight;
    [Range(0.1f, 2)]
    public float SideWallsWidth;
    [Range(0.1f, 2)]
    public float PalaceBaseHeight;

    /// <summary>
    /// Defaults run from x -3 to 3 and y 0 to 8.
    /// </summary>
    public IVector2 PalaceBottomLeftLimit            = new IVector2( -3, 0 );
    public IVector2 PalaceTopRightLimit              = new IVector2( 3, 8 );
    /// <summary>
    /// A zero x here makes GetCellSize divide by zero, which gives infinity for a float, not an
    /// exception.
    /// </summary>
    public IVector2 RoomGridSize                     = new IVector2();

    [Range(0.01f, 0.5f)]
    public float WalkableFloorHeight                 = 0.05f;
    [Range(2, 5)]
    public int PalaceBlockHeight                     = 3;

    public List<DefaultRoomSetting> DefaultRooms;
    public List<ColorItem> DefaultColors;
    public List<FrameItem> DefaultFrames;
    public List<WallpaperItem> DefaultWallpapers;
    public List<DoorItem> DefaultDoors;

    [Tooltip("Starting workers count")]
    public int DefaultWorkers                        = 3;

    [Tooltip("Currencies at palace creation")]
    public CurrencyAmount[] DefaultWallet;

    [Tooltip("Resources at palace creation")]
    public ResourceAmount[] DefaultResources;
    public List<WarcampPartItem> DefaultWarcamp;

    public LevelTableItem LevelTable;

    public GameFormula SpeedupTimeFormula;
    public GameFormula GoldToExpFormula;
    public GameFormula CryToGoldFormula;

    /// <summary>
    /// Bottom-left grid corner relative to the room centre: size 10x6 with margin (1, 0.5) gives
    /// (-4, -2.5, 0).
    /// </summary>
    public Vector3 GetGridStartPoint()
    {
        return -RoomSize / 2 + RoomGridBottomLeftMargin;
    }

    public float GetCellSize ()
    {
        // Uses only the x axis: width 10, margins 1 and 1 and 8 columns give cells of 1.
        return (RoomSize - RoomGridBottomLeftMargin - RoomGridTopRightMargin).x / RoomGridSize.x;
    }

    public ColorItem GetRandomColor()
    {
        // An empty list gives null; a null list throws.
        if (DefaultColors.Count == 0)
        {
            return null;
        }
        int ind = UnityEngine.Random.Range(0, DefaultColors.Count);
        return DefaultColors[ind];
    }

    public DoorItem GetRandomDoor()
    {
        // An empty list gives null; a null list throws.
        if (DefaultDoors.Count == 0)
        {
            return null;
        }
        int ind = UnityEngine.Random.Range(0, DefaultDoors.Count);
        return DefaultDoors[ind];
    }
}
