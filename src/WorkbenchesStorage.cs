/*
 * Caches the player's workbenches by id and by resource id, and derives worker counts from them.
 * Every add or replace in the reactive Workbenches dictionary is pushed to OnWorkbenchUpdated,
 * which recomputes the number of busy workbenches; that count is combined with the palace's worker
 * total to give free workers, mirrored into FreeWorkersCount. Data arrives through Reset or
 * PatchStorage, which route each entry to AddItem or Update, and Storage and Place derive modified
 * copies and send them through Update.
 */
using System.Collections.Generic;
using System.Linq;
using LastHero.Network.Data;
using UniRx;
using UnityEngine;

public class WorkbenchesStorage
{
    public static readonly Utility.ValueDelegate<int> FreeWorkersCount = new Utility.ValueDelegate<int>();
        
    
    public static readonly Subject<WorkbenchData> OnWorkbenchUpdated = new Subject<WorkbenchData>();

    /// <summary>
    /// Publishes nothing until the first workbench update, then recounts all workbenches on each
    /// update.
    /// </summary>
    public static ReactiveProperty<int>
        WorkingCount = OnWorkbenchUpdated.Select(_ => GetWorkingCount()).ToReactiveProperty();

    /// <summary>
    /// CombineLatest emits only after both the palace stream and WorkingCount have produced a
    /// value; 5 workers and 2 busy workbenches give 3.
    /// </summary>
    public static ReactiveProperty<int>
        FreeWorkersCountStream =
            Palace.PalaceUpdateStream.CombineLatest(WorkingCount, (palace, working) => palace.workers - working)
                .ToReactiveProperty();

    static WorkbenchesStorage()
    {
        Workbenches.ObserveReplace().Subscribe(h => { OnWorkbenchUpdated.OnNext(h.NewValue); });
        Workbenches.ObserveAdd().Subscribe(h => { OnWorkbenchUpdated.OnNext(h.Value); });


        FreeWorkersCountStream.Subscribe((val) =>
        {
            FreeWorkersCount.Value = val;
        });
    }
    
    private static readonly Dictionary<string, Utility.ValueDelegate<WorkbenchData>>
        workbenchesByIdObservables = new Dictionary<string, Utility.ValueDelegate<WorkbenchData>>();

    public static Utility.ValueDelegate<WorkbenchData> ObserveWorkbench(string wbId)
    {
        // One observer per id is created and cached; it starts with the current data, or null if
        // the id is unknown, and follows later updates for that id.
        return workbenchesByIdObservables.GetOrUpdate(wbId, () =>
        {
            var action = new Utility.ValueDelegate<WorkbenchData>(Get(wbId), true);
            OnWorkbenchUpdated.Where(data => data.id == wbId).Subscribe((a) =>
            {
                action.Value = a;
            });


            return action;
        });
    }

    private static readonly ReactiveDictionary<string, WorkbenchData>
        Workbenches = new ReactiveDictionary<string, WorkbenchData>();

    private static readonly Dictionary<string, List<string>> WorkbenchesByResourceId =
        new Dictionary<string, List<string>>();
    
    public static void Reset(List<WorkbenchData> data)
    {
        // Clearing fires no add or replace event, so only the workbenches re-added by PatchStorage
        // notify listeners.
        Workbenches.Clear();
        WorkbenchesByResourceId.Clear();
        PatchStorage(data);
    }

    public static void PatchStorage(List<WorkbenchData> data)
    {
        foreach (var d in data)
        {
            // Known ids go through Update, which also raises WorkbenchEvents.DataUpdated; new ones
            // only raise OnWorkbenchUpdated through the add notification.
            if (Workbenches.ContainsKey(d.id))
            {
                Update(d);
            }
            else
            {
                AddItem(d);
            }
        }
    }

    public static void AddItem(WorkbenchData d)
    {
        // A duplicate id is logged and ignored, leaving the stored data and the resource index
        // unchanged.
        if (Workbenches.ContainsKey(d.id))
        {
            Debug.LogWarning("Trying to storage existing workbench");
            return;
        }

        Workbenches.Add(d.id, d);

        WorkbenchesByResourceId.GetOrUpdate(d.resourceId, () => new List<string>()).Add(d.id);
    }

    public static WorkbenchData Get(string id)
    {
        return id == null ? null : Workbenches.GetOrDefault(id);
    }

    public static WorkbenchData GetByResourceId(string resourceId)
    {
        // Returns the first workbench registered for the resource; asking about an unknown
        // resource stores an empty list for it and returns null.
        var ids = WorkbenchesByResourceId.GetOrUpdate(resourceId, () => new List<string>());
        return ids.Count == 0 ? null : Workbenches[ids[0]];
    }

    public static void Update(WorkbenchData newData)
    {
        // Unknown ids are logged as an error but still stored through AddItem, and DataUpdated is
        // raised in both branches.
        if (!Workbenches.ContainsKey(newData.id))
        {
            Debug.LogError("No workbench with id: " + newData.id + " found in cache");
            AddItem(newData);
        }
        else
        {
            Workbenches[newData.id] = newData;
        }

        ExEvent.WorkbenchEvents.DataUpdated.Call(newData);
    }


    public static Dictionary<string, int> GetAllProducedResources()
    {
        var storaged = new Dictionary<string, int>();

        foreach (var wb in Workbenches.Values)
        {
            foreach (var slot in wb.queue)
            {
                // Counts completed queue slots per resource across all workbenches: two completed
                // slots for resource a and one for b give a:2, b:1.
                if (slot.IsComplete)
                {
                    if (!storaged.ContainsKey(slot.resourceId))
                    {
                        storaged.Add(slot.resourceId, 0);
                    }

                    storaged[slot.resourceId]++;
                }
            }
        }

        return storaged;
    }

    public static void Update(List<WorkbenchData> newDatas)
    {
        foreach (var d in newDatas)
        {
            Update(d);
        }
    }

    public static void Storage(string id)
    {
        // The indexer throws KeyNotFoundException for an unknown id; the modified copy from
        // WithStorage is stored and announced through Update.
        var wb = Workbenches[id];

        Update((WorkbenchData) wb.WithStorage());
    }

    public static void Place(string id, string roomId, IVector2 pos)
    {
        var wb = Workbenches[id];

        Update((WorkbenchData) wb.WithRoom(roomId, pos));
    }

    public static int GetWorkingCount()
    {
        var count = 0;
        foreach (var data in Workbenches.Values)
        {
            // Counts workbenches whose queue isn't complete, skipping null entries.
            if (data == null)
            {
                continue;
            }

            if (!data.IsQueueComplete)
            {
                count++;
            }
        }

        return count;
    }

    public static int Count()
    {
        return Workbenches.Count;
    }

    public static Dictionary<string, WorkbenchData>.ValueCollection GetAllWorkbenches()
    {
        // Returns the live value collection, so it reflects later changes and can't be enumerated
        // while the storage is being modified.
        return Workbenches.Values;
    }
}
