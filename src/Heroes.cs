/*
 * Tracks heroes by id and publishes counts through ValueDelegate holders: total heroes, heroes
 * ready for a mission, heroes without a resource id, and, per resource id, the number of ready
 * heroes. Reset clears everything and feeds each hero to Refresh, while Update feeds a batch
 * without clearing. Refresh keeps a set of ready hero ids per resource id in step with the record
 * map, then recomputes the counts it affects.
 */
using System.Collections.Generic;
using Network.Data.Warcamp;
using UniRx;

public class Heroes
{
    private static Dictionary<string, HeroData> HeroesMap = new Dictionary<string, HeroData>();
    /// <summary>
    /// Per-resource-id observables, created lazily by ObserveHeroClass. Reset only zeroes them, so
    /// existing subscribers stay attached.
    /// </summary>
    private static readonly Dictionary<string, Utility.ValueDelegate<int>> heroesObservables = new Dictionary<string, Utility.ValueDelegate<int>>();
    
    public static readonly Utility.ValueDelegate<int> ReadyHeroes = new Utility.ValueDelegate<int>(0);
    public static readonly Utility.ValueDelegate<int> HeroesCount = new Utility.ValueDelegate<int>(0);
    public static readonly Utility.ValueDelegate<int> AvailableForTraining = new Utility.ValueDelegate<int>(0);

    /// <summary>
    /// Resource id to the ids of heroes ready for a mission. The sizes of these sets are the
    /// per-class counts.
    /// </summary>
    private static readonly Dictionary<string, HashSet<string>> HeroesAvailableMapByResource = new Dictionary<string, HashSet<string>>();

    public static Utility.ValueDelegate<int> ObserveHeroClass(HeroItem hero)
    {
        return ObserveHeroClass(hero.ResourceId);
    }
    
    private static Utility.ValueDelegate<int> ObserveHeroClass(string heroResourceId)
    {
        return heroesObservables.GetOrUpdate(heroResourceId, () => new Utility.ValueDelegate<int>(GetHeroesCount(heroResourceId)));
    }

    
    public static void Reset(List<HeroData> heroes)
    {
        HeroesMap.Clear();
        HeroesAvailableMapByResource.Clear();
        
        foreach (var val in heroesObservables.Values)
        {
            val.Value = 0;
        }

        HeroesCount.Value = 0;
        ReadyHeroes.Value = 0;
        AvailableForTraining.Value = 0;
        
        foreach (var hero in heroes)
        {
            Refresh(hero);
        }
    }
    
    public static void Update(List<HeroData> heroes)
    {
        foreach (var hero in heroes)
        {
            Refresh(hero);
        }
    }

    public static void Refresh(HeroData hero) {
        // find old availability
        var oldHero = HeroesMap.GetOrDefault(hero.heroId);
        if (oldHero == null)
        {
            // A hero seen for the first time only needs adding if it is ready.
            if (hero.IsReadyToMission())
                HeroesAvailableMapByResource.GetOrUpdate(hero.resourceId, () => new HashSet<string>()).Add(hero.heroId);

            HeroesMap[hero.heroId] = hero;
        }
        else
        {
            // The id is removed under the old resource id and added again under the new one only
            // if ready, so a class change or a hero becoming busy both move the counts. Example: a
            // ready hero moving from A to B leaves A's set one smaller and B's one larger.
            if (oldHero.resourceId != null)
                HeroesAvailableMapByResource.GetOrUpdate(oldHero.resourceId, () => new HashSet<string>()).Remove(oldHero.heroId);
            if (hero.IsReadyToMission())
                HeroesAvailableMapByResource.GetOrUpdate(hero.resourceId, () => new HashSet<string>()).Add(hero.heroId);

            HeroesMap[hero.heroId] = hero;
        }

        // Both the old and the new resource counts are pushed, since either may have changed. A
        // null old hero is ignored.
        RefreshHeroClassCount(oldHero);
        RefreshHeroClassCount(hero);
        RefreshReadyHeroesCount();
        RefreshAvailableForTraninigCount();
        
        HeroesCount.Value = HeroesMap.Count;
    }

    public static int GetHeroesCount(string resourceId)
    {
        return HeroesAvailableMapByResource.GetOrUpdate(resourceId, () => new HashSet<string>()).Count;
    }

    private static void RefreshHeroClassCount(HeroData hero)
    {
        if (hero == null || hero.resourceId == null)
            return;
        
        var heroesCount = GetHeroesCount(hero.resourceId);
        heroesObservables.GetOrUpdate(hero.resourceId, () => new Utility.ValueDelegate<int>(0))
            .Value = heroesCount;
    }
    
    private static void RefreshReadyHeroesCount()
    {
        var count = 0;
        foreach (var hero in HeroesMap.Values)
        {
            if (hero.IsReadyToMission())
                count++;
        }
        ReadyHeroes.Value = count;
    }
    
    /// <summary>
    /// Heroes with no resource id are the ones counted as available for training.
    /// </summary>
    private static void RefreshAvailableForTraninigCount()
    {
        var count = 0;
        foreach (var hero in HeroesMap.Values)
        {
            if (hero.resourceId == null)
                count++;
        }

        AvailableForTraining.Value = count;
    }

    public static IEnumerable<HeroData> GetHeroEnumerator()
    {
        return HeroesMap.Values;
    }
    
    public static HeroData Get(string key)
    {
        return HeroesMap.GetOrDefault(key);
    }
}
