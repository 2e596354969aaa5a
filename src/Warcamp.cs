/*
 * Keeps the warcamp parts the player owns, keyed by part id, and announces changes through both Rx
 * subjects and a ValueDelegate. Refresh replaces the whole set, while Update inserts or overwrites
 * one part and tells new purchases apart from changes to parts already owned.
 */
using System.Collections.Generic;
using LastHero.Network.Data;
using Network.Data.Warcamp;
using UniRx;

public class Warcamp
{
    public static readonly Utility.ValueDelegate OnWarcampUpdated = new Utility.ValueDelegate();
    public static Subject<Unit> OnUpdated = new Subject<Unit>();

    public static Subject<WarcampPartData> OnPartBought = new Subject<WarcampPartData>();
    public static Subject<WarcampPartData> OnPartUpdated = new Subject<WarcampPartData>();

    private static readonly Dictionary<string, WarcampPartData> WarcampParts
        = new Dictionary<string, WarcampPartData>();

    /// <summary>
    /// Resets with full data
    /// </summary>
    public static void Refresh(List<WarcampPartData> warcamp)
    {
        WarcampParts.Clear();

        foreach (var w in warcamp)
        {
            // Dictionary.Add throws if the list holds the same partId twice.
            WarcampParts.Add(w.partId, w);
        }

        OnUpdated.OnNext(Unit.Default);
        OnWarcampUpdated.Invoke();
    }

    public static void Update(WarcampPartData part)
    {
        // Must be read before the write below, after which the key always exists; a part counts as
        // bought simply by being present.
        var partBought = WarcampParts.ContainsKey(part.partId);


        WarcampParts[part.partId] = part;

        if (partBought)
        {
            OnPartUpdated.OnNext(part);
        }
        else
        {
            OnPartBought.OnNext(part);
        }

        OnUpdated.OnNext(Unit.Default);
        OnWarcampUpdated.Invoke();
    }

    public static WarcampPartData GetPart(string partId)
    {
        return WarcampParts.GetOrDefault(partId);
    }

    public static bool IsPartBought(string partId)
    {
        return WarcampParts.ContainsKey(partId);
    }

    public static int GetPartsCount()
    {
        return WarcampParts.Count;
    }
}
