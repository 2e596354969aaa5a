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
	public static readonly IObservable<int> LevelStream = Observable.Select<PalaceData, int>((IObservable<PalaceData>) PalaceUpdateStream, (Func<PalaceData, int>) ((PalaceData p) => p.level));
	public static readonly ReactiveProperty<int> WorkersCount = new ReactiveProperty<int>(0);
	private static Tweener _expTween;
	private static PalaceConstructorData _constructorData;
	private static readonly Dictionary<IVector2, RoomData> _rooms = new Dictionary<IVector2, RoomData>();
	private static readonly Dictionary<string, RoomData> _roomsById = new Dictionary<string, RoomData>();
	private static readonly Dictionary<string, BehaviorSubject<RoomData>> uniqueRooms = new Dictionary<string, BehaviorSubject<RoomData>>();

	static Palace()
	{
		ObservableExtensions.Subscribe<PalaceData>((IObservable<PalaceData>) PalaceUpdateStream, (Action<PalaceData>) delegate(PalaceData data)
			{
				Palace.WorkersCount.Value = data.workers;
			});
	}

	public static IObservable<RoomData> ObserveUniqueRoom(UniqueRoomItem resource)
	{
		return Observable.Where<RoomData>((IObservable<RoomData>) Palace.uniqueRooms.GetOrUpdate<string, BehaviorSubject<RoomData>>(resource.ResourceId, (Func<BehaviorSubject<RoomData>>) (() => new BehaviorSubject<RoomData>((RoomData) null))), (Func<RoomData, bool>) ((RoomData a) => a != null));
	}

	public static void Refresh(PalaceData data)
	{
		Palace.Data.Value = data;
		Palace.PalaceUpdateStream.OnNext(Palace.Data.Value);
		ExEvent.PalaceEvents.PalaceDataUpdated.Call(Palace.Data.Value);
	}

	public static void Refresh(PalaceData data, List<RoomData> rooms)
	{
		if (data == null)
		{
			return;
		}
		Palace.Reset();
		Palace.Data.Value = data;
		Palace.PalaceUpdateStream.OnNext(Palace.Data.Value);
		ExEvent.PalaceEvents.PalaceDataUpdated.Call(Palace.Data.Value);
		foreach (RoomData roomData in rooms)
		{
			Palace._rooms.Add(roomData.position, roomData);
			Palace._roomsById.Add(roomData.id, roomData);
			Palace.OnNextUniqRoom(roomData);
		}
	}

	public static void Reset()
	{
		Palace._rooms.Clear();
		Palace._roomsById.Clear();
		Palace.Data.Value = PalaceData.Empty;
	}

	public static RoomData GetRoom(IVector2 cell)
	{
		if (!Palace._rooms.ContainsKey(cell))
		{
			return null;
		}
		return Palace._rooms[cell];
	}

	public static RoomData GetRoom(string id)
	{
		if (!Palace._roomsById.ContainsKey(id))
		{
			return null;
		}
		return Palace._roomsById[id];
	}

	public static List<RoomData> GetAllRooms()
	{
		return Enumerable.ToList<RoomData>(Palace._rooms.Values);
	}

	public static void UpdateRoomData(RoomData data)
	{
		Palace._rooms[data.position] = data;
		Palace._roomsById[data.id] = data;
		Palace.OnNextUniqRoom(data);
	}

	public static void AddSingleRoom(RoomData newRoom)
	{
		Palace._rooms.Add(newRoom.position, newRoom);
		Palace._roomsById.Add(newRoom.id, newRoom);
		Palace.OnNextUniqRoom(newRoom);
	}

	public static Dictionary<string, List<IVector2>> GetAllBusyCells(bool withAdditionalRoomCells = false, bool excludeDisabled = false)
	{
		Dictionary<string, List<IVector2>> dictionary = new Dictionary<string, List<IVector2>>();
		using (Dictionary<IVector2, RoomData>.ValueCollection.Enumerator enumerator = Palace._rooms.Values.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				RoomData room = enumerator.Current;
				if (excludeDisabled && !room.enabled)
				{
					continue;
				}
				dictionary.Add(room.id, new List<IVector2>
				{
					room.position
				});
				if (withAdditionalRoomCells && room.IsUnique)
				{
					UniqueRoomItem roomById = UniformItemDatabase.GetRoomById(room.resourceId);
					foreach (IVector2 vector2 in roomById.AdditionalBusyCells)
					{
						if (vector2.x == 0 && vector2.y == 0)
						{
							continue;
						}
						dictionary[room.id].Add(room.position + vector2);
					}
				}
			}
		}
		return dictionary;
	}

	public static PalaceData GetPalace()
	{
		return Palace.Data.Value;
	}

	public static PalaceConstructorData GetConstructor()
	{
		return Palace._constructorData;
	}

	public static void UpdateConstructor(PalaceConstructorData c)
	{
		Palace._constructorData = c;
		ExEvent.PalaceEvents.PalaceConstructorDataUpdated.Call(c);
	}

	private static void OnNextUniqRoom(RoomData room)
	{
		if (!room.IsUnique)
		{
			return;
		}
		BehaviorSubject<RoomData> orUpdate = Palace.uniqueRooms.GetOrUpdate(room.resourceId, (Func<BehaviorSubject<RoomData>>) (() => new BehaviorSubject<RoomData>((RoomData) null)));
		orUpdate.OnNext(room);
	}

	public static CurrencyAmount CalculatePriceMooded(CurrencyAmount resourcePrice)
	{
	return new CurrencyAmount(resourcePrice.name, Mathf.FloorToInt((float)Palace.Data.Value.priceMoodMultiplier * resourcePrice.amount));
	}

	public static void MoveRoom(RoomData room)
	{
		RoomData roomData = Palace._roomsById[room.id];
		Palace._roomsById.Remove(room.id);
		Palace._rooms.Remove(roomData.position);
		room.InternalAddDecorations(roomData);
		Palace._rooms.Add(room.position, room);
		Palace._roomsById.Add(room.id, room);
	}
}
