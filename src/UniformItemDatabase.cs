/*
 * A scene component whose serialized fields reference the game's databases. Static methods reach
 * it through Instance, which is the reference held by GameManager, so every call needs that
 * reference set. Most methods forward one id to one database. A few add null handling, a fallback
 * or a derived index.
 */
using System.Collections.Generic;
using LastHero.Network.Data;
using UnityEngine;

/// <summary>
/// Keeps all item databases in a single place, so items can be referenced by their
/// resource id only and looked up here by that id.
/// </summary>
[AddComponentMenu("Game/Uniform item database")]
public class UniformItemDatabase : MonoBehaviour
{
	public PalaceSettingsItem PalaceSettings;
	public ItemsDatabase Items;
	public RoomDatabase Rooms;
	public FrameDatabase Frames;
	public WallpaperDatabase Wallpapers;
	public ColorDatabase Colors;
	public MissionsDatabase Missions;
	public GameFormula CrystalTimeCost;
	public WorkbenchesDatabase Workbenches;
	public ResourcesDatabase Resources;
	public HeroesDatabase HeroDatabase;
	public WarcampDatabase WarcampDatabase;
	public ChestsDatabase ChestDatabase;
	public WorkersPriceTableItem WorkersTable;
	public StoragePriceTableItem StoragePrices;
	public EnemiesDatabase Enemies;

	/// <summary>
	/// This component keeps no singleton of its own and reads GameManager's reference on every
	/// access.
	/// </summary>
	public static UniformItemDatabase Instance
	{
		get
		{
			return GameManager.UniformItemDatabase;
		}
	}

	public static PalaceSettingsItem GetPalace()
	{
		return Instance.PalaceSettings;
	}

	/// <summary>
	/// A null id returns null without touching the database. An unknown frame also yields null.
	/// </summary>
	public static Sprite GetFrameSprite(string resourceId)
	{
		if (resourceId == null)
		{
			return null;
		}
		var item = Instance.Frames.GetFrame(resourceId);
		return item == null ? null : item.Sprite;
	}

	public static Sprite GetWallpaperSprite(string resourceId)
	{
		if (resourceId == null)
		{
			return null;
		}
		var item = Instance.Wallpapers.Get(resourceId);
		return item == null ? null : item.Sprite;
	}

	/// <summary>
	/// Looks up the Colors database, not Wallpapers. A null id or an unknown color gives white, so
	/// callers can tint without checks.
	/// </summary>
	public static Color GetWallpaperColor(string resourceId)
	{
		if (resourceId == null)
		{
			return Color.white;
		}
		var item = Instance.Colors.Get(resourceId);
		return item == null ? Color.white : item.color;
	}

	/// <summary>
	/// Items is searched first, and Workbenches is tried only when that returns null. An id present
	/// in both resolves to the Items entry.
	/// </summary>
	public static BaseRoomItem GetRoomItem(string itemResourceId)
	{
		var item = Instance.Items.GetItem(itemResourceId);
		return item ?? Instance.Workbenches.Get(itemResourceId);
	}

	/// <summary>
	/// Only the Items database is queried, so workbenches found by GetRoomItem are not in this
	/// list.
	/// </summary>
	public static List<BaseRoomItem> GetRoomItems(StorageCategoryType category)
	{
		return Instance.Items.GetItems(category);
	}

	public static UniqueRoomItem GetRoomById(string resourceId)
	{
		return Instance.Rooms.GetRoomById(resourceId);
	}

	public static UniqueRoomItem GetRoomByType(RoomType typ)
	{
		return Instance.Rooms.GetRoomByType(typ);
	}

	public static MissionGroupItem GetMission(string resourceId)
	{
		return Instance.Missions.Get(resourceId);
	}

	public static WorkbenchItem GetWorkbench(string resourceId)
	{
		return Instance.Workbenches.Get(resourceId);
	}

	public static List<WorkbenchItem> GetWorkbenches()
	{
		return Instance.Workbenches.GetAll();
	}

	public static List<ResourceItem> GetResources()
	{
		return Instance.Resources.Items;
	}

	public static ResourceItem GetResource(string resId)
	{
		return Instance.Resources.Get(resId);
	}

	public static List<HeroItem> GetHeroes()
	{
		return Instance.HeroDatabase.Items;
	}

	public static HeroItem GetHero(string resId)
	{
		return Instance.HeroDatabase.Get(resId);
	}

	public static HeroItem GetHeroOrNull(string resId)
	{
		return Instance.HeroDatabase.Get(resId);
	}

	public static WarcampPartItem GetWarcampPart(string resId)
	{
		return Instance.WarcampDatabase.Get(resId);
	}

	public static WarcampPartItem GetWarcampPartByHeroId(string resId)
	{
		return Instance.WarcampDatabase.GetByHeroId(resId);
	}

	public static IEnumerable<WarcampPartItem> GetWarcampParts()
	{
		return Instance.WarcampDatabase.Parts;
	}

	public static ChestItem GetChest(string chestId)
	{
		return Instance.ChestDatabase.Get(chestId);
	}

	/// <summary>
	/// Prices the next hire from the palace's current worker count. Example: with 3 workers, the
	/// table is asked for index 4.
	/// </summary>
	public static CurrencyAmount GetNextWorkerPrice()
	{
		var index = Palace.GetPalace().workers + 1;
		return Instance.WorkersTable.GetPriceFor(index);
	}

	public static List<ChestItem> GetChests()
	{
		return Instance.ChestDatabase.Items;
	}

	public static EnemyItem GetEnemy(string enemyId)
	{
		return Instance.Enemies.Get(enemyId);
	}
}
