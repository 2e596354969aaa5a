/*
 * Holds the player's currencies and item resources in static state and publishes each change
 * through Rx subjects, ValueDelegate callbacks and per-resource observers. Currency changes go
 * through ResetCurrency, Donate or Withdraw, which write Currencies and then emit the new total on
 * CurrencyUpdateStream; gold and crystal totals are split off from it and tweened into smoothed
 * properties for display. Item changes are written to a ReactiveDictionary whose add and replace
 * notifications feed OnItemUpdated, which recomputes the total item count and refreshes any cached
 * per-resource observer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using ExEvent;
using LastHero.Network.Data;
using UniRx;
using UnityEngine;

public class Wallet
{
    public static readonly Utility.ValueDelegate OnWalletUpdated = new Utility.ValueDelegate();
    public static readonly Utility.ValueDelegate<int>
        ItemsCount = new Utility.ValueDelegate<int>();

    private static readonly ReactiveDictionary<string, ItemData>
        Resources = new ReactiveDictionary<string, ItemData>();

    public static BehaviorSubject<long> ItemsCountStream = new BehaviorSubject<long>(0);
    /// <summary>
    /// Starts as null, so subscribers get a null first; the count handler treats it as a trigger
    /// and per-resource observers filter it out.
    /// </summary>
    public static BehaviorSubject<ItemData> OnItemUpdated = new BehaviorSubject<ItemData>(null);

    public static readonly BehaviorSubject<Unit> OnCurrenciesUpdated = new BehaviorSubject<Unit>(Unit.Default);
    /// <summary>
    /// Carries the new absolute total of one currency, not the change.
    /// </summary>
    public static readonly Subject<CurrencyAmount> CurrencyUpdateStream = new Subject<CurrencyAmount>();

    public static readonly IObservable<long>
        GoldUpdateStream =
            CurrencyUpdateStream.Where(c => c.name == Currency.GOLD).Select(c => c.amount);

    public static readonly IObservable<long>
        CrystalUpdateStream =
            CurrencyUpdateStream.Where(c => c.name == Currency.CRYSTAL).Select(c => c.amount);

    public static readonly LongReactiveProperty
        GoldUpdateStreamSmoothed = new LongReactiveProperty();

    public static readonly LongReactiveProperty
        CrystalUpdateStreamSmoothed = new LongReactiveProperty();

    public static readonly Utility.DictionaryDelegate<Currency, long>
        Currencies = new Utility.DictionaryDelegate<Currency, long>();

    private static readonly Dictionary<string, Utility.ValueDelegate<long>>
        resourcesBehaviours = new Dictionary<string, Utility.ValueDelegate<long>>();

    static Wallet()
    {
        Resources.ObserveAdd().Subscribe(item => { OnItemUpdated.OnNext(item.Value); });
        Resources.ObserveReplace().Subscribe(item => { OnItemUpdated.OnNext(item.NewValue); });

        // Runs on every item add or replace and on the null emitted by ResetItems, summing all
        // amounts; the initial null sets the count to 0 at startup.
        OnItemUpdated.Subscribe(_ =>
        {
            var c = Resources.Sum(r => r.Value.amount);
            ItemsCountStream.OnNext(c);
            ItemsCount.Value = (int) c;
        });

        GoldUpdateStream.Subscribe(amount =>
        {
            var absolute = Mathf.Abs(GoldUpdateStreamSmoothed.Value - amount);
            // Tween length grows with the size of the jump and is clamped between 0.1 and 2
            // seconds: going from 0 to 5000 gold gives t = 0.5 and about 1.05 s, while jumps of
            // 10000 or more take 2 s.
            var duration = Mathf.Lerp(.1f, 2f, absolute / 10000f);

            if (_goldTween != null)
            {
                // Stopping the running tween lets the new one start from whatever value the
                // display has reached, instead of two tweens driving the same property.
                _goldTween.Kill();
            }

            _goldTween = DOTween.To(() => GoldUpdateStreamSmoothed.Value, a => GoldUpdateStreamSmoothed.Value = a,
                amount, duration).OnComplete(() => { _goldTween = null; });
        });


        CrystalUpdateStream.Subscribe(amount =>
        {
            var absolute = Mathf.Abs(CrystalUpdateStreamSmoothed.Value - amount);
            // Crystals use a scale of 100 instead of 10000, so a change of 50 already takes about
            // 1.05 s.
            var duration = Mathf.Lerp(.1f, 2f, absolute / 100f);

            if (_cryTween != null)
            {
                _cryTween.Kill();
            }

            _cryTween = DOTween.To(() => CrystalUpdateStreamSmoothed.Value, a => CrystalUpdateStreamSmoothed.Value = a,
                amount, duration).OnComplete(() => { _cryTween = null; });
        });
    }

    private static Tweener _goldTween;
    private static Tweener _cryTween;

    public static Utility.ValueDelegate<long> ObserveResource(ResourceItem res)
    {
        return ObserveResource(res.ResourceId);
    }

    /// <summary>
    /// Creates at most one observer per resource id and caches it; it starts at the current count
    /// and is refreshed from Resources whenever an item with that id is added or replaced.
    /// </summary>
    private static Utility.ValueDelegate<long> ObserveResource(string resId)
    {
        return resourcesBehaviours.GetOrUpdate(resId, () =>
        {
            var observable = new Utility.ValueDelegate<long>(GetResourceCount(resId));
            OnItemUpdated.Where(r => r != null && r.resourceId == resId).Subscribe(_ =>
            {
                observable.Value = GetResourceCount(resId);
            });

            return observable;
        });
    }

    public static List<CurrencyAmount> GetWallet()
    {
        var result = new List<CurrencyAmount>();
        foreach (var currency in Currencies)
        {
            result.Add(new CurrencyAmount(currency.Key, currency.Value));
        }

        return result;
    }

    public static void ResetCurrency(List<CurrencyAmount> c)
    {
        // A null list leaves currencies and listeners untouched.
        if (c == null)
        {
            return;
        }

        // Currencies missing from the new list are dropped without any update emitted for them, so
        // smoothed displays keep their last total.
        Currencies.Clear();
        foreach (var currency in c)
        {
            Currencies.Add(currency.name, currency.amount);
            CurrencyUpdateStream.OnNext(currency);
        }

        OnCurrenciesUpdated.OnNext(Unit.Default);
        OnWalletUpdated.Invoke();
    }

    public static void ResetItems(List<ItemData> c)
    {
        // Clearing raises no add or replace event, so the null emission forces the item count back
        // to 0 and cached resource observers are zeroed by hand; each item added afterwards fires
        // its own update.
        Resources.Clear();
        OnItemUpdated.OnNext(null);
        foreach (var val in resourcesBehaviours.Values)
        {
            val.Value = 0;
        }
        foreach (var curr in c)
        {
            Resources.Add(curr.resourceId, curr);
        }
    }

    public static long Get(Currency currency)
    {
        // A missing currency reads as 0, so Enough(name, 0) is true even for a currency never
        // received.
        if (!Currencies.ContainsKey(currency))
        {
            return 0;
        }

        return Currencies[currency];
    }


    public static bool Enough(Currency name, long amount)
    {
        if (Get(name) < amount)
        {
            return false;
        }

        return true;
    }


    public static bool Enough(CurrencyAmount price)
    {
        if (Get(price.name) < price.amount)
        {
            return false;
        }

        return true;
    }


    public static void Withdraw(CurrencyAmount price)
    {
        var newValue = Get(price.name) - price.amount;
        // Balances never go below zero: withdrawing 50 from 30 leaves 0.
        if (newValue < 0)
        {
            newValue = 0;
        }

        Currencies[price.name] = newValue;
        CurrencyUpdateStream.OnNext(new CurrencyAmount(price.name, Currencies[price.name]));
        OnCurrenciesUpdated.OnNext(Unit.Default);
        OnWalletUpdated.Invoke();
    }


    public static void Withdraw(CurrencyAmount[] prices)
    {
        // Each price is withdrawn separately, so listeners get a full round of update events per
        // entry.
        foreach (var p in prices)
        {
            Withdraw(p);
        }
    }


    public static void Donate(CurrencyAmount curr)
    {
        var prev = Get(curr.name);
        Currencies[curr.name] = prev + curr.amount;
        CurrencyUpdateStream.OnNext(new CurrencyAmount(curr.name, Currencies[curr.name]));
        OnCurrenciesUpdated.OnNext(Unit.Default);
        OnWalletUpdated.Invoke();
    }

    public static void Donate(CurrencyAmount[] curr)
    {
        // Unlike the array Withdraw, the general update events fire once after all currencies are
        // added, while CurrencyUpdateStream still gets one total per entry.
        for (var i = 0; i < curr.Length; i++)
        {
            var name = curr[i].name;
            var prev = Get(name);
            Currencies[name] = prev + curr[i].amount;
            CurrencyUpdateStream.OnNext(new CurrencyAmount(name, Currencies[name]));
        }

        OnCurrenciesUpdated.OnNext(Unit.Default);
        OnWalletUpdated.Invoke();
    }

    #region Resources

    public static long GetResourceCount(string resId)
    {
        return Resources.ContainsKey(resId) ? Resources[resId].amount : 0;
    }

    public static ItemData GetResource(string resId, bool createDefault = true)
    {
        if (createDefault)
        {
            // With createDefault, a missing resource gets a zero-amount item with ItemData.ItemMap
            // as parameters, placed through GetOrUpdate.
            return Resources.GetOrUpdate(resId, () => new ItemData
            {
                resourceId = resId,
                amount = 0,
                parameters = ItemData.ItemMap
            });
        }
        return Resources.GetOrDefault(resId);
    }

    public static void DonateResource(ItemData item)
    {
        // Reads the current item, zero-filled if absent, combines it with Add and writes it back
        // through the indexer, so the dictionary's add or replace notification drives the count
        // and per-resource updates.
        Resources[item.resourceId] = GetResource(item.resourceId).Add(item);
    }

    public static void WithdrawResource(ItemData item)
    {
        Resources[item.resourceId] = GetResource(item.resourceId).Subtract(item);
    }

    public static void WithdrawResource(IEnumerable<ItemData> withdrawed)
    {
        foreach (var d in withdrawed)
        {
            WithdrawResource(d);
        }
    }

    public static void Donate(ItemData[] donated)
    {
        foreach (var d in donated)
        {
            DonateResource(d);
        }
    }

    public static bool EnoughResources(string resId, int i)
    {
        // An absent resource fails the check even when i is 0 or negative, unlike Get for
        // currencies.
        if (Resources.ContainsKey(resId))
        {
            return Resources[resId].amount >= i;
        }

        return false;
    }

    public static List<ItemData> GetResources()
    {
        return Resources.Values.ToList();
    }

    public static bool ContainsAll(List<ResourceAmount> resList)
    {
        // Only presence is checked, not amounts, so an entry holding 0 still counts.
        foreach (var r in resList)
        {
            var val = r.resource.ResourceId;
            if (Resources.GetOrDefault(val) == null)
            {
                return false;
            }
        }

        return true;
    }

    #endregion

    /// <summary>
    /// Re-emits the current total on ItemsCountStream without touching ItemsCount or OnItemUpdated.
    /// </summary>
    public static void FakeTriggerItemCount()
    {
        ItemsCountStream.OnNext(Resources.Sum(r => r.Value.amount));
    }
}
