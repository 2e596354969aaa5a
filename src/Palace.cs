/*
 * Holds the client's current palace state in static members: the PalaceData value, an update
 * stream and an event that both carry it, and the rooms indexed twice, by grid cell and by id.
 * Refresh with a room list rebuilds everything. UpdateRoomData, AddSingleRoom and MoveRoom change
 * single rooms and must keep both dictionaries in step. Unique rooms also feed one replaying
 * subject per resource id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using ExEvent;
using LastHero.Network;
using LastHero.Network.Data;
using UniRx;
using UnityEngine;

public class Palace
{
	public static readonly Utility.ValueDelegate<PalaceData> Data = new Utility.ValueDelegate<PalaceData>(PalaceData.Empty);
	public static readonly BehaviorSubject<PalaceData> PalaceUpdateStream = new BehaviorSubject<PalaceData>(Data.Value);
	public static readonly IObservable<int> LevelStream = PalaceUpdateStream.Select(p => p.level);
	public static readonly ReactiveProperty<int> WorkersCount = new ReactiveProperty<int>(0);
	private static Tweener _expTween;
	private static PalaceConstructorData _constructorData;
	private static readonly Dictionary<IVector2, RoomData> _rooms = new Dictionary<IVector2, RoomData>();
	private static readonly Dictionary<string, RoomData> _roomsById = new Dictionary<string, RoomData>();
	private static readonly Dictionary<string, BehaviorSubject<RoomData>> uniqueRooms = new Dictionary<string, BehaviorSubject<RoomData>>();

	/// <summary>
	/// BehaviorSubject replays its current value on subscribe, so WorkersCount takes the initial
	/// Empty data's workers at once and then follows every OnNext.
	/// </summary>
	static Palace()
	{
		PalaceUpdateStream.Subscribe(delegate(PalaceData data)
			{
				WorkersCount.Value = data.workers;
			});
	}

	/// <summary>
	/// The subjects start at null and the filter drops that value. A subscriber made before the
	/// room loads waits, and one made later gets the latest room at once.
	/// </summary>
	public static IObservable<RoomData> ObserveUniqueRoom(UniqueRoomItem resource)
	{
		return uniqueRooms.GetOrUpdate(resource.ResourceId, () => new BehaviorSubject<RoomData>(null)).Where(a => a != null);
	}

	public static void Refresh(PalaceData data)
	{
		Data.Value = data;
		PalaceUpdateStream.OnNext(Data.Value);
		ExEvent.PalaceEvents.PalaceDataUpdated.Call(Data.Value);
	}

	/// <summary>
	/// A null data is ignored and nothing is cleared. Reset runs first so Add does not throw on
	/// rooms from an earlier load. Stream subscribers run before the rooms are re-added, so GetRoom
	/// called from them returns null.
	/// </summary>
	public static void Refresh(PalaceData data, List<RoomData> rooms)
	{
		if (data == null)
		{
			return;
		}
		Reset();
		Data.Value = data;
		PalaceUpdateStream.OnNext(Data.Value);
		ExEvent.PalaceEvents.PalaceDataUpdated.Call(Data.Value);
		foreach (RoomData roomData in rooms)
		{
			_rooms.Add(roomData.position, roomData);
			_roomsById.Add(roomData.id, roomData);
			OnNextUniqRoom(roomData);
		}
	}

	/// <summary>
	/// Data is replaced without OnNext, so stream subscribers keep the last pushed value until the
	/// next Refresh.
	/// </summary>
	public static void Reset()
	{
		_rooms.Clear();
		_roomsById.Clear();
		Data.Value = PalaceData.Empty;
	}

	public static RoomData GetRoom(IVector2 cell)
	{
		if (!_rooms.ContainsKey(cell))
		{
			return null;
		}
		return _rooms[cell];
	}

	public static RoomData GetRoom(string id)
	{
		if (!_roomsById.ContainsKey(id))
		{
			return null;
		}
		return _roomsById[id];
	}

	public static List<RoomData> GetAllRooms()
	{
		return _rooms.Values.ToList();
	}

	/// <summary>
	/// Overwrites by key at the room's current position. Only MoveRoom removes an old position
	/// entry.
	/// </summary>
	public static void UpdateRoomData(RoomData data)
	{
		_rooms[data.position] = data;
		_roomsById[data.id] = data;
		OnNextUniqRoom(data);
	}

	/// <summary>
	/// Dictionary.Add throws if the position or the id is already taken.
	/// </summary>
	public static void AddSingleRoom(RoomData newRoom)
	{
		_rooms.Add(newRoom.position, newRoom);
		_roomsById.Add(newRoom.id, newRoom);
		OnNextUniqRoom(newRoom);
	}

	/// <summary>
	/// Example: a unique room at (3,2) whose offsets are (0,0) and (1,0) yields [(3,2), (4,2)]. The
	/// zero offset is skipped because the base cell is already listed.
	/// </summary>
	public static Dictionary<string, List<IVector2>> GetAllBusyCells(bool withAdditionalRoomCells = false, bool excludeDisabled = false)
	{
		Dictionary<string, List<IVector2>> busyCells = new Dictionary<string, List<IVector2>>();
		foreach (RoomData room in _rooms.Values)
		{
			if (excludeDisabled && !room.enabled)
			{
				continue;
			}
			busyCells.Add(room.id, new List<IVector2>
			{
				room.position
			});
			if (withAdditionalRoomCells && room.IsUnique)
			{
				UniqueRoomItem uniqueRoom = UniformItemDatabase.GetRoomById(room.resourceId);
				foreach (IVector2 offset in uniqueRoom.AdditionalBusyCells)
				{
					if (offset.x == 0 && offset.y == 0)
					{
						continue;
					}
					busyCells[room.id].Add(room.position + offset);
				}
			}
		}
		return busyCells;
	}

	public static PalaceData GetPalace()
	{
		return Data.Value;
	}

	public static PalaceConstructorData GetConstructor()
	{
		return _constructorData;
	}

	public static void UpdateConstructor(PalaceConstructorData c)
	{
		_constructorData = c;
		ExEvent.PalaceEvents.PalaceConstructorDataUpdated.Call(c);
	}

	private static void OnNextUniqRoom(RoomData room)
	{
		if (!room.IsUnique)
		{
			return;
		}
		uniqueRooms.GetOrUpdate(room.resourceId, () => new BehaviorSubject<RoomData>(null)).OnNext(room);
	}

	/// <summary>
	/// Example: multiplier 1.5 and amount 7 give 10.5, which is floored to 10.
	/// </summary>
	public static CurrencyAmount CalculatePriceMooded(CurrencyAmount resourcePrice)
	{
		return new CurrencyAmount(resourcePrice.name, Mathf.FloorToInt(Data.Value.priceMoodMultiplier * resourcePrice.amount));
	}

	/// <summary>
	/// The id must already be present, or the indexer throws. The old record supplies the position
	/// to free. Unique-room subjects are not notified here.
	/// </summary>
	public static void MoveRoom(RoomData room)
	{
		RoomData oldRoom = _roomsById[room.id];
		_roomsById.Remove(room.id);
		_rooms.Remove(oldRoom.position);
		room.InternalAddDecorations(oldRoom);
		_rooms.Add(room.position, room);
		_roomsById.Add(room.id, room);
	}
}
