using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools registered at run time for a prefab, reached by the prefab's instance id.
/// Spawn hands out a returned copy (or a new one), active under the given parent;
/// Return deactivates a spawned copy and keeps it for the next Spawn.
/// </summary>
public static class RuntimePooler
{
    private class Pool
    {
        public GameObject Prefab;
        public readonly Stack<GameObject> Free = new Stack<GameObject>();
    }

    private static readonly Dictionary<int, Pool> _pools = new Dictionary<int, Pool>();
    private static readonly Dictionary<int, Pool> _givenObjects = new Dictionary<int, Pool>();

    /// <summary>
    /// Makes initialSize copies of the prefab at once; more are made when the pool runs out.
    /// size and smoothFill ask for a gradual filling up to size, which no caller turns on.
    /// </summary>
    public static void RegisterRuntimePool(GameObject prefab, int initialSize, int size, bool smoothFill = false)
    {
        if (_pools.ContainsKey(prefab.GetInstanceID()))
        {
            return;
        }

        var pool = new Pool { Prefab = prefab };
        for (int i = 0; i < initialSize; i++)
        {
            var go = Object.Instantiate(prefab);
            go.SetActive(false);
            pool.Free.Push(go);
        }

        _pools.Add(prefab.GetInstanceID(), pool);
    }

    public static GameObject Spawn(int prefabInstanceId, Transform parent)
    {
        Pool pool;
        if (!_pools.TryGetValue(prefabInstanceId, out pool))
        {
            Debug.LogError("No runtime pool for prefab " + prefabInstanceId);
            return null;
        }

        GameObject go = null;
        while (go == null && pool.Free.Count > 0)
        {
            go = pool.Free.Pop();
        }

        if (go == null)
        {
            go = Object.Instantiate(pool.Prefab, parent);
        }

        go.transform.SetParent(parent, false);
        go.transform.SetAsLastSibling();
        go.SetActive(true);
        _givenObjects[go.GetInstanceID()] = pool;
        return go;
    }

    public static void Return(GameObject go)
    {
        Pool pool;
        if (!_givenObjects.TryGetValue(go.GetInstanceID(), out pool))
        {
            Object.Destroy(go);
            return;
        }

        _givenObjects.Remove(go.GetInstanceID());
        go.SetActive(false);
        pool.Free.Push(go);
    }
}
