/*
 * Each PoolType is served by the first entry in Pools with that type. The static Spawn and Return
 * work through Instance, which Awake sets, so Spawn needs a live Pooler in the scene, while Return
 * without one destroys the object. Free objects wait in a stack per type, so the object returned
 * last is handed out first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of the scene's often created objects: a prefab per PoolType.
/// Spawn hands out a returned object of that type (or a new copy of the prefab), active;
/// Return deactivates the object and keeps it here for the next Spawn.
/// </summary>
public class Pooler : MonoBehaviour
{
    [Serializable]
    public class PoolEntry
    {
        public PoolType Type;
        public GameObject Prefab;
    }

    public static Pooler Instance { get; private set; }

    public List<PoolEntry> Pools = new List<PoolEntry>();

    /// <summary>
    /// Stacks are made on first use by GetFree, so a type missing from Pools only throws when a new
    /// copy is needed.
    /// </summary>
    private readonly Dictionary<PoolType, Stack<GameObject>> _free = new Dictionary<PoolType, Stack<GameObject>>();

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        // A newer Pooler may already have replaced Instance; only the current one clears it.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public static GameObject Spawn(PoolType type, Transform parent = null)
    {
        GameObject go = null;
        var free = Instance.GetFree(type);
        // Pooled objects destroyed elsewhere compare equal to null in Unity; they are popped and
        // dropped until a live one is found or the stack is empty.
        while (go == null && free.Count > 0)
        {
            go = free.Pop();
        }

        if (go == null)
        {
            go = Instantiate(Instance.GetPrefab(type), Instance.transform);
        }

        if (parent != null)
        {
            // With worldPositionStays false the object keeps its local position, rotation and
            // scale under the new parent.
            go.transform.SetParent(parent, false);
        }

        go.SetActive(true);
        return go;
    }

    public static GameObject SpawnWorld(PoolType type, Vector3 worldPosition)
    {
        var go = Spawn(type);
        // Set after Spawn, so the object lands at this world point whatever its parent.
        go.transform.position = worldPosition;
        return go;
    }

    public static GameObject SpawnWorld(PoolType type, Transform parent, Vector3 worldPosition)
    {
        var go = Spawn(type, parent);
        go.transform.position = worldPosition;
        return go;
    }

    public static void Return(PoolType type, GameObject go)
    {
        if (go == null)
        {
            return;
        }

        if (Instance == null)
        {
            Destroy(go);
            return;
        }

        go.SetActive(false);
        // Free objects are kept under the pooler, out of their last parent.
        go.transform.SetParent(Instance.transform, false);
        Instance.GetFree(type).Push(go);
    }

    private Stack<GameObject> GetFree(PoolType type)
    {
        Stack<GameObject> free;
        if (!_free.TryGetValue(type, out free))
        {
            free = new Stack<GameObject>();
            _free.Add(type, free);
        }

        return free;
    }

    private GameObject GetPrefab(PoolType type)
    {
        foreach (var entry in Pools)
        {
            if (entry.Type == type)
            {
                return entry.Prefab;
            }
        }

        throw new ArgumentException("No pool for " + type + " in " + name);
    }
}
