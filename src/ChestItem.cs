/*
 * Defines a chest reward whose reward lists, item counts, level and price can be overwritten from
 * a ChestResource through Refresh. Gold and crystal bounds are worked out lazily: each Min/Max
 * getter calls RefreshCache, which scans RewardCurrency on the first call and keeps the results in
 * non-serialized fields for later calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Map/Chest")]
public class ChestItem : PricableItem, DatabaseItems.IRefreshableItem<ChestResource>
{
    public GameObject UIPrefab;
    public Sprite InfoBackground;
    public int MinResourceItems                    = 0;
    public int MaxResourceItems                    = 1;
    public List<CurrencyReward> RewardCurrency;
    public List<ResourceReward> RewardResources;
    public int Level;

    public long MinGold
    {
        get
        {
            RefreshCache();
            return minGold;
        }
    }
    public long MaxGold
    {
        get
        {
            RefreshCache();
            return maxGold;
        }
    }
    public long MinCry
    {
        get
        {
            RefreshCache();
            return minCry;
        }
    }
    public long MaxCry
    {
        get
        {
            RefreshCache();
            return maxCry;
        }
    }

    [NonSerialized] private long minGold;
    [NonSerialized] private long maxGold;
    [NonSerialized] private long minCry;
    [NonSerialized] private long maxCry;
    /// <summary>
    /// Set on the first RefreshCache call; every later getter call returns the stored bounds
    /// without scanning again.
    /// </summary>
    [NonSerialized] private bool refreshed;

    private void RefreshCache ()
    {
        if (refreshed)
        {
            return;
        }

        refreshed = true;
        
        foreach (var currency in RewardCurrency)
        {
            if (currency.name == Currency.GOLD)
            {
                // A reward with chance below 100 may not drop, so its guaranteed minimum counts as
                // 0; chance 50 with min 10 gives curMin 0.
                long curMin = currency.chance < 100 ? 0 : currency.min;
                // A maxGold of 0 means no gold entry has been taken yet, so the first entry sets
                // both bounds; after that the lowest minimum and the highest maximum win, so
                // entries (10..20) and (5..50) give 5 and 50.
                if (maxGold == 0 || minGold > curMin)
                {
                    minGold = curMin;
                }  
                if (maxGold == 0 || maxGold < currency.max)
                {
                    maxGold = currency.max;
                }
            }
            else if (currency.name == Currency.CRYSTAL)
            {
                long curMin = currency.chance < 100 ? 0 : currency.min;
                // Same rule as for gold, applied to crystal entries; currencies other than gold
                // and crystal are ignored.
                if (maxCry == 0 || minCry > curMin)
                {
                    minCry = curMin;
                }  
                if (maxCry == 0 || maxCry < currency.max)
                {
                    maxCry = currency.max;
                }
            }
        }
    }

    /// <summary>
    /// Copies the resource's reward lists, item counts, level and price onto this asset, replacing
    /// the current values.
    /// </summary>
    public void Refresh(ChestResource resource)
    {
        RewardCurrency       = resource.rewardCurrency;
        RewardResources      = resource.rewardResources;
        MinResourceItems     = resource.minResourceItems;
        MaxResourceItems     = resource.maxResourceItems;
        Level                = resource.level;
        Price                = resource.price;
    }
}
