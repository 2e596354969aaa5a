/*
 * Tracks visitors by index, with a separate set of those counted as active. Refresh merges server
 * records and Tick re-checks IsActive over time. Both compare set membership with IsActive to
 * raise appeared, inactive or updated events. Local actions replace a record with a modified copy
 * and raise updated.
 */
using System.Collections.Generic;
using LastHero.Network;
using Network.Data;
using UnityEngine;

public class Visitors
{
	public static readonly Utility.ValueDelegate<VisitorData> OnVisitorAppeared = new Utility.ValueDelegate<VisitorData>();
	public static readonly Utility.ValueDelegate<VisitorData> OnVisitorBecomeInactive = new Utility.ValueDelegate<VisitorData>();
	public static readonly Utility.ValueDelegate<VisitorData> OnVisitorUpdated = new Utility.ValueDelegate<VisitorData>();
	private static GameObject TimerInstance;
	private static readonly Dictionary<int, VisitorData> visitors = new Dictionary<int, VisitorData>();
	private static readonly HashSet<int> visitorsActive = new HashSet<int>();

	public static bool IsLoaded { get; private set; }

	/// <summary>
	/// IsLoaded becomes true even for an empty list. Visitors absent from the list are kept, not
	/// removed.
	/// </summary>
	public static void Refresh(List<VisitorData> list)
	{
		IsLoaded = true;
		foreach (var data in list)
		{
			Refresh(data);
		}
	}

	/// <summary>
	/// New active visitor raises appeared. Known active visitor raises inactive if it stopped,
	/// otherwise updated. Known inactive visitor raises appeared if it became active. A known
	/// visitor that stays inactive raises nothing.
	/// </summary>
	public static void Refresh(VisitorData visitor)
	{
		if (!visitors.ContainsKey(visitor.index))
		{
			visitors.Add(visitor.index, visitor);
			if (visitor.IsActive)
			{
				visitorsActive.Add(visitor.index);
				OnVisitorAppeared.OnNext(visitor);
			}
		}
		else
		{
			visitors[visitor.index] = visitor;

			if (visitorsActive.Contains(visitor.index))
			{
				if (!visitor.IsActive)
				{
					visitorsActive.Remove(visitor.index);
					OnVisitorBecomeInactive.OnNext(visitor);
				}
				else
				{
					OnVisitorUpdated.OnNext(visitor);
				}
			}
			else if (visitor.IsActive)
			{
				visitorsActive.Add(visitor.index);
				OnVisitorAppeared.OnNext(visitor);
			}
		}		
	}

	public static List<VisitorData> GetAllActive()
	{
		List<VisitorData> list = new List<VisitorData>();
		foreach (var i in visitorsActive)
		{
			list.Add(visitors[i]);
		}
		return list;
	}

	/// <summary>
	/// Covers changes that come from time passing rather than new data. Only visitorsActive is
	/// changed inside the loop, never the visitors dictionary being enumerated.
	/// </summary>
	public static void Tick()
	{
		foreach (var key in visitors.Keys)
		{
			if (visitorsActive.Contains(key))
			{
				if (!visitors[key].IsActive)
				{
					visitorsActive.Remove(key);
					OnVisitorBecomeInactive.OnNext(visitors[key]);
				}
			}
			else if (visitors[key].IsActive)
			{
				visitorsActive.Add(key);
				OnVisitorAppeared.OnNext(visitors[key]);
			}
		}		
	}

	/// <summary>
	/// Removed from the active set without raising inactive. timeEnd is set one second before
	/// server time, and Tick re-adds the visitor only if it still reports IsActive.
	/// </summary>
	public static void Spend(int visitorId)
	{
		visitorsActive.Remove(visitorId);
		visitors[visitorId].timeEnd = NetworkManager.ServerTime.AddSeconds(-1);
	}

	public static void CancelPurchase(int visitorId)
	{
		var copy = visitors[visitorId];
		visitors[visitorId] = copy.CopyWithoutResource(false);
		OnVisitorUpdated.OnNext(visitors[visitorId]);
	}

	public static void CancelWallet(int visitorId)
	{
		var copy = visitors[visitorId];
		visitors[visitorId] = copy.CopyWithoutWallet();
		OnVisitorUpdated.OnNext(visitors[visitorId]);
	}

	public static void SellItem(int visitorId)
	{
		var copy = visitors[visitorId];
		visitors[visitorId] = copy.CopyWithoutResource(true);
		OnVisitorUpdated.OnNext(visitors[visitorId]);
	}

	/// <summary>
	/// Raises no events and leaves IsLoaded as it was.
	/// </summary>
	public static void Clear()
	{
		visitors.Clear();
		visitorsActive.Clear();
	}

	/// <summary>
	/// Returns null for an unknown index instead of throwing.
	/// </summary>
	public static VisitorData Get(int visitorId)
	{
		return visitors.GetOrDefault(visitorId, null);
	}

}
